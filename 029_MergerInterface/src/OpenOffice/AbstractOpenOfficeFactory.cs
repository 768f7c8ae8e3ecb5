/*
 * Abstract factory with one shared instance that creates OpenOffice document listeners and
 * mergers.
 */
namespace MergerInterface.OpenOffice
{
    public abstract class AbstractOpenOfficeFactory
    {
        /// <summary>
        /// Built once when the type initialises; the concrete type is always OpenOfficeFactory.
        /// </summary>
        private static readonly AbstractOpenOfficeFactory factory = new OpenOfficeFactory();

        public static AbstractOpenOfficeFactory Factory {
            get { return factory; }
        }

        public abstract IOfficeDocumentListener CreateListener(string fileName);
        public abstract IOpenOfficeMerger CreateMerger();


    }
}
