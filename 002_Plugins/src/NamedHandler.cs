using System;

namespace App.Proxy {
	/// <summary>Line handler type identifier.</summary>
    public class NamedHandler {
		/// <summary>Delegate handling a line unit.</summary>
		/// <param name="unit">Line structure.</param>
        public delegate void HandlerCallback(ProtocolUnit unit);

        /// <summary>Name associated with unit handler type. Use to invoke unit handlers.</summary>
        public string Name;
        public NamedHandler.HandlerCallback Handler;

		/// <summary>Named line type identifier and handler.</summary>
		/// <param name="name">Line protocol unit type.</param>
		/// <param name="handler">Protocol delegate.</param>
        public NamedHandler(string name, NamedHandler.HandlerCallback handler) {
            Name = name;
            Handler = handler;
        }
    }
}
