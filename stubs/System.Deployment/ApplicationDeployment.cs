// STAND-IN: System.Deployment.Application.ApplicationDeployment (ClickOnce), which Mono's
// System.Deployment lacks. A program run here is never network deployed.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed => false;

        /// <summary>Only a network-deployed program has a deployment.</summary>
        public static ApplicationDeployment CurrentDeployment =>
            throw new InvalidOperationException("Application identity is not set: the program is not network deployed.");

        public bool IsFirstRun => false;
    }
}
