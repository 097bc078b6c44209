using System.Collections.Generic;
using System.Threading.Tasks;

namespace Velmeto.Apps.EAS3
{
    /// <summary>
    /// Offer a protocol object in a CS- service to collect and mail user and system information.
    /// </summary>
    public interface IProtocolService
    {
        /// <summary>
        /// Add a protocol entry to the debug protocol. 
        /// </summary>
        void Add(string item, int level = Eas3Globals.PROT_INF);

        /// <summary>
        /// Return the content of one or more log protocol entries.
        /// </summary>
        IEnumerable<string> Get(int? level = null);

        /// <summary>
        /// Return the content of one or more log protocol entries as list view items.
        /// </summary>
        IEnumerable<ProtocolListItem> GetAsListItems(int? level = null);

        /// <summary>
        /// Send out the protocol content to the support mail collector if user wants so. 
        /// Uses some storage and more importantly administration logic.
        /// </summary>
        Task<bool> SendAsEmail(int? level = null);
    }
}
