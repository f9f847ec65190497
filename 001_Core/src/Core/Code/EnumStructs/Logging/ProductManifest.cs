/*
 * Plain data record for a product: a name, four lists of IdentificationStep, and attachment,
 * version, encryption, expression, reboot and selector fields. Copying the struct copies only the
 * list references, so copies share the same lists.
 */
using System.Collections.Generic;
using System.Timers;
using System.Security.Permissions;
using System.Security.Cryptography;

namespace App.Logging
{
    public struct ProductManifest
    {
        public string productName;
        /// <summary>
        /// All four lists are null in a default instance and must be created before use.
        /// </summary>
        public List<IdentificationStep> identificationMethods;
        public List<IdentificationStep> inittransfer;
        public List<IdentificationStep> prerun;
        public List<IdentificationStep> postrun;

        public string attachmentid;
        public string version;
        public string attachment;
        public int required;

        public string encryption;
        public string expression;
        public int reboot;
        public string selectors;
    }
}
