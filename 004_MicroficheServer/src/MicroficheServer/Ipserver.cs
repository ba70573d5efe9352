/*
 * Keeps a lock-guarded stack of reusable SocketAsyncEventArgs objects. It also defines plain data
 * classes whose properties carry DataMember attributes for serialization: connection details, a
 * list of strings, a command/value pair and a part record.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MicroficheServer.Properties;

namespace MicroficheServer
{
    /// <summary>
    /// Items are reused last in, first out. Pop and Push lock on the stack itself so concurrent
    /// calls don't interleave. Count reads without the lock, so its value is only a snapshot.
    /// </summary>
    internal sealed class SocketAsyncEventArgsPool
    {
        private readonly Stack<SocketAsyncEventArgs> _pool;

        //Constructor - Initializes the instance.
        internal SocketAsyncEventArgsPool(int capacity)
        {
            // Capacity only presizes the stack; it still grows if more items are pushed.
            _pool = new Stack<SocketAsyncEventArgs>(capacity);
        }

        //The number of SocketAsyncEventArgs instances in the pool.
        internal int Count => _pool.Count;

        //Removes a SocketAsyncEventArgs instance from the pool.
        internal SocketAsyncEventArgs Pop()
        {
            lock (_pool)
            {
                // Stack.Pop throws InvalidOperationException when the pool is empty; nothing here
                // waits for an item to be returned.
                return _pool.Pop();
            }
        }

        internal void Push(SocketAsyncEventArgs item)
        {
            // Null is rejected before taking the lock, so Pop never hands out a null item.
            if(item == null)
            {
                throw new ArgumentNullException("item", Resources.ITEMS_CANT_BE_NULL);
            }

            lock (_pool)
            {
                _pool.Push(item);
            }
        }
    }

    public class ConnectionInformation
    {
        public ConnectionInformation()
        {
        }
        [DataMember]
        public string HostAddress { get; set; }
        [DataMember]
        public string ConnectionId { get; set; }
        [DataMember]
        public string TabName { get; set; }
    }

    public class MicroficheConnections
    {
        [DataMember]
        public List<string> MicroficheList { get; set; }
        public MicroficheConnections() {
            // The list is created here so MicroficheList starts empty rather than null.
            MicroficheList = new List<string>();
        }
    }

    public class Commands
    {
        public Commands()
        {

        }

        [DataMember]
        public string Command { get; set; }
        [DataMember]
        public string Value { get; set; }
    }

    /// <summary>
    /// Every value, including quantities and prices, is held as a string, and nothing here parses
    /// or checks it.
    /// </summary>
    public class FicheData
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string PartNumber { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
        [DataMember]
        public string Quanity { get; set; }
        [DataMember]
        public string Cost { get; set; }
        [DataMember]
        public string Msrp { get; set; }
        [DataMember]
        public string FicheFinderSourceCode { get; set; }
        [DataMember]
        public string Bin { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public string Min { get; set; }
        [DataMember]
        public string Max { get; set; }
        [DataMember]
        public string OnHand { get; set; }
        [DataMember]
        public string Cprice { get; set; }
        [DataMember]
        public string Rqty { get; set; }
    }
}
