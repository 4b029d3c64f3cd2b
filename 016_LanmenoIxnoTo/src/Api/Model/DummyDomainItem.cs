/*
 * Provides one shared, empty domain item that UI-only items can use as their inner item.
 */
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Model
{
    public class DummyDomainItem : DomainItem
    {
        /// <summary>
        /// Created on the first read of Instance and then reused by every caller.
        /// </summary>
        private static DummyDomainItem instance;

        /// <summary>
        /// Fixed name "DummyDomainItem" and an empty second argument.
        /// </summary>
        private DummyDomainItem() : base("DummyDomainItem", string.Empty)
        {

        }

        public static DummyDomainItem Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DummyDomainItem();
                }
                return instance;
            }
        }
    }
}
