using System;

namespace Obroria.Remote
{
    /// <summary>
    /// MarshalByRefObject, so a remoting sender calls MyCallback on this instance through a proxy
    /// rather than on a copy.
    /// </summary>
    public abstract class AbstractBroadcastedMessageEventSink : MarshalByRefObject 
    {
        protected abstract void InternalCallback( string str );

        /// <summary>
        /// Public entry point for the remote caller; subclasses supply the handling in
        /// InternalCallback.
        /// </summary>
        public void MyCallback( string str )
        {
            this.InternalCallback( str );
        }
    }
}
