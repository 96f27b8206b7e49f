/*
 * Lets components send RPCs by passing a method delegate instead of a string: the method's name
 * and up to five arguments are handed to a BowserRPCDelegate, which makes the actual network call.
 * When the delegate reports that it is simulating RPCs, the RPCToAll overloads invoke the method
 * directly on this object and the RPCToOthers overloads do nothing. Only Method.Name is sent, so
 * the action must be a named method that the receiving side can find by that name; a lambda's name
 * would not match.
 */
using System;
using UnityEngine;

namespace Bowser.Core
{
    public abstract class BowserRPCSenderBase : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before any send method runs, because every overload dereferences it
        /// without a null check.
        /// </summary>
        [SerializeField] protected BowserRPCDelegate rpcDelegate;

        protected void RPCToAll(Action action) 
        {
            // The local call replaces the network call entirely, so the method runs once, on this
            // object only.
            if (rpcDelegate.IsSimulatingRPC) { action(); return; }
            rpcDelegate.RPCToAll(action.Method.Name); 
        }

        protected void RPCToAll<T1>(Action<T1> action, T1 value1) 
        {
            if (rpcDelegate.IsSimulatingRPC) { action(value1); return; }
            rpcDelegate.RPCToAll(action.Method.Name, value1); 
        }

        protected void RPCToAll<T1, T2>(Action<T1, T2> action, T1 value1, T2 value2) 
        {
            if (rpcDelegate.IsSimulatingRPC) { action(value1, value2); return; }
            rpcDelegate.RPCToAll(action.Method.Name, value1, value2); 
        }

        protected void RPCToAll<T1, T2, T3>(Action<T1, T2, T3> action, T1 value1, T2 value2, T3 value3) 
        {
            if (rpcDelegate.IsSimulatingRPC) { action(value1, value2, value3); return; }
            rpcDelegate.RPCToAll(action.Method.Name, value1, value2, value3); 
        }

        protected void RPCToAll<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 value1, T2 value2, T3 value3, T4 value4) 
        {
            if (rpcDelegate.IsSimulatingRPC) { action(value1, value2, value3, value4); return; }
            rpcDelegate.RPCToAll(action.Method.Name, value1, value2, value3, value4); 
        }

        protected void RPCToAll<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> action, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5) 
        {
            if (rpcDelegate.IsSimulatingRPC) { action(value1, value2, value3, value4, value5); return; }
            rpcDelegate.RPCToAll(action.Method.Name, value1, value2, value3, value4, value5); 
        }
        
        /// <summary>
        /// No local call here: with simulated RPCs the only participant is this client, and
        /// RPCToOthers excludes it.
        /// </summary>
        protected void RPCToOthers(Action action) 
        { 
            if (!rpcDelegate.IsSimulatingRPC) 
                rpcDelegate.RPCToOthers(action.Method.Name); 
        }

        protected void RPCToOthers<T1>(Action<T1> action, T1 value1) 
        { 
            if (!rpcDelegate.IsSimulatingRPC) 
                rpcDelegate.RPCToOthers(action.Method.Name, value1); 
        }

        protected void RPCToOthers<T1, T2>(Action<T1, T2> action, T1 value1, T2 value2) 
        { 
            if (!rpcDelegate.IsSimulatingRPC) 
                rpcDelegate.RPCToOthers(action.Method.Name, value1, value2); 
        }

        protected void RPCToOthers<T1, T2, T3>(Action<T1, T2, T3> action, T1 value1, T2 value2, T3 value3) 
        { 
            if (!rpcDelegate.IsSimulatingRPC) 
                rpcDelegate.RPCToOthers(action.Method.Name, value1, value2, value3); 
        }

        protected void RPCToOthers<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 value1, T2 value2, T3 value3, T4 value4) 
        { 
            if (!rpcDelegate.IsSimulatingRPC) 
                rpcDelegate.RPCToOthers(action.Method.Name, value1, value2, value3, value4); 
        }

        protected void RPCToOthers<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> action, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5) 
        { 
            if (!rpcDelegate.IsSimulatingRPC) 
                rpcDelegate.RPCToOthers(action.Method.Name, value1, value2, value3, value4, value5); 
        }

        /// <summary>
        /// Ownership comes from the delegate, not from a view on this object.
        /// </summary>
        protected bool IsPhotonViewMine() => rpcDelegate.IsPhotonViewMine();
    }
    
    /// <summary>
    /// Transport used by BowserRPCSenderBase; parameters travel as a params object array, so
    /// value-type arguments are boxed.
    /// </summary>
    public abstract class BowserRPCDelegate : MonoBehaviour
    {
        public abstract bool IsSimulatingRPC { get; }
        public abstract void RPCToAll(string methodName, params object[] parameters);
        public abstract void RPCToOthers(string methodName, params object[] parameters);
        public abstract void RPCToPlayer(string methodName, Photon.Realtime.Player targetPlayer, params object[] parameters);
        public abstract bool IsPhotonViewMine();
    }
}
