/*
 * Holds one dynamic registration: a name, its endpoint, topics, metadata, requester details, and
 * its registration and activity times. Each constructor goes through Initialize, which sets both
 * times to the same current local time and clears Topics. This is why the longer constructors
 * assign Topics and Meta after calling it.
 */
using System;

namespace App.Proxy {
    /// <summary>Registration for a dynamic app belonging to this ICH.</summary>
    public class Registrant {
        public DateTime DtRegistered       = DateTime.MinValue;
        public DateTime DtLastActive       = DateTime.MinValue;
        public string   Name               = Support.StringTable.GetEmpty();
        /// <summary>
        /// UserName and MachineName are not set by any constructor, so they stay empty unless
        /// assigned afterward.
        /// </summary>
        public string   UserName           = Support.StringTable.GetEmpty();
        public string   MachineName        = Support.StringTable.GetEmpty();
        public string   ProtocolAndPort    = Support.StringTable.GetEmpty();
        public string   Topics             = Support.StringTable.GetEmpty();
        public string   Meta               = Support.StringTable.GetEmpty();

        /// <summary>Common initialization.</summary>
        /// <param name="name">Name.</param>
        /// <param name="uri">Uri.</param>
		protected void Initialize(string name, string uri) {
            DtRegistered    = DateTime.Now;
            // Last-active starts equal to the registration time; RegisterDynamic in RequestContext
            // later advances only DtLastActive on re-registration.
            DtLastActive    = DtRegistered;
            Name            = name;
            ProtocolAndPort = uri;
            Topics          = Support.StringTable.GetEmpty();
        }

        public Registrant() {
            Initialize(Support.StringTable.GetEmpty(), Support.StringTable.GetEmpty());
        }

        public Registrant(string name, string uri) {
            Initialize(name, uri);
        }
        
        public Registrant(string name, string uri, string topics) {
            Initialize(name, uri);
            Topics = topics;
        }

        public Registrant(string name, string uri, string topics, string meta) {
            Initialize(name, uri);
            Topics = topics;
            Meta   = meta;
        }
    }
}
