/*
 * Maps a custom configuration section to typed accessors: an ApplicationDetails element with
 * name, vendor and version, a collection of CMS components keyed by title (each with its property
 * elements keyed by uniqueKey) and a collection of workflow actions keyed by name.
 * System.Configuration builds each collection entry through CreateNewElement and tells entries
 * apart with GetElementKey.
 */
using System.Configuration;
using MelteTro.API.Exceptions;

namespace MelteTro.API
{
    internal class APISettings : ConfigurationSection
    {

        [ConfigurationProperty("ApplicationDetails")]
        public ApplicationDetailsElement ApplicationDetails
        {
            get { return this["ApplicationDetails"] as ApplicationDetailsElement; }
        }

        [ConfigurationProperty("CmsComponents")]
        public CmsComponentCollection CmsComponents
        {
            get { return this["CmsComponents"] as CmsComponentCollection; }
        }

        [ConfigurationProperty("WorkflowActions")]
        public WorkFlowActionCollection WorkFlowActions
        {
            // The indexer string must match the WorkflowActions attribute exactly, even though the
            // property is named WorkFlowActions.
            get { return this["WorkflowActions"] as WorkFlowActionCollection; }
        }
    }

    internal class CmsComponentCollection : ConfigurationElementCollection
    {
        public CmsComponentConfigurationElement this[int index] 
        {
            get { return BaseGet(index) as CmsComponentConfigurationElement; }
            // Removes any element already at index before adding, so assigning replaces that
            // element rather than inserting next to it.
            set
            {
                if (BaseGet(index) != null)
                    BaseRemoveAt(index);
                BaseAdd(index, value);
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new CmsComponentConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element == null)
            {
                throw new APIArgumentNullException("element");
            }
            // Title is the key, so two components with the same title are treated as duplicates
            // when the section is loaded; uniqueKey plays no part in it.
            return ((CmsComponentConfigurationElement)element).Title;
        }
    }

    internal class WorkFlowActionCollection : ConfigurationElementCollection
    {

        protected override ConfigurationElement CreateNewElement()
        {
            return new WorkFlowActionElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            if (element == null)
            {
                throw new APIArgumentNullException("WorkFlowActionElement");
            }
            // Name is the key; ClassName is not part of it.
            return ((WorkFlowActionElement)element).Name;
        }
    }

    internal class CmsComponentConfigurationElement : ConfigurationElement
    {

        /// <summary>
        /// uniqueKey and title must be present for the element to load, while description,
        /// virtualPath, iconPath and the property elements may be left out.
        /// </summary>
        [ConfigurationProperty("uniqueKey", IsRequired = true)]
        public string UniqueKey
        {
            get { return this["uniqueKey"] as string; }
        }

        [ConfigurationProperty("title", IsRequired = true)]
        public string Title
        {
            get { return this["title"] as string; }
        }

        [ConfigurationProperty("virtualPath", IsRequired = false)]
        public string VirtualPath
        {
            get { return this["virtualPath"] as string; }
        }

        [ConfigurationProperty("iconPath", IsRequired = false)]
        public string IconPath
        {
            get { return this["iconPath"] as string; }
        }

        [ConfigurationProperty("description", IsRequired = false)]
        public string Description
        {
            get { return this["description"] as string; }
        }

        [ConfigurationProperty("", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(CmsComponentPropertyElement), AddItemName = "property")]
        public CmsComponentPropertyCollection Properties
        {
            get { return this[""] as CmsComponentPropertyCollection; }
        }
    }

    internal class CmsComponentPropertyCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new CmsComponentPropertyElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((CmsComponentPropertyElement)element).UniqueKey;
        }
    }

    internal class CmsComponentPropertyElement : ConfigurationElement
    {
        [ConfigurationProperty("uniqueKey", IsRequired = true)]
        public string UniqueKey
        {
            get { return this["uniqueKey"] as string; }
        }

        [ConfigurationProperty("title")]
        public string Title
        {
            get { return this["title"] as string; }
        }

        [ConfigurationProperty("description")]
        public string Description
        {
            get { return this["description"] as string; }
        }

        [ConfigurationProperty("defaultValue")]
        public string DefaultValue
        {
            get { return this["defaultValue"] as string; }
        }

        [ConfigurationProperty("controlType")]
        public string ControlType
        {
            get { return this["controlType"] as string; }
        }

        [ConfigurationProperty("defaultLockedValue")]
        public string DefaultLockedValue
        {
            get { return this["defaultLockedValue"] as string; }
        }

        [ConfigurationProperty("AdditionalSettings")]
        public string AdditionalSettings
        {
            get { return this["AdditionalSettings"] as string; }
        }
    }

    internal class ApplicationDetailsElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return this["name"] as string; }
        }

        [ConfigurationProperty("vendor", IsRequired = true)]
        public string Vendor
        {
            get { return this["vendor"] as string; }
        }

        [ConfigurationProperty("version", IsRequired = true)]
        public string Version
        {
            get { return this["version"] as string; }
        }
    }

    internal class WorkFlowActionElement : ConfigurationElement
    {

        [ConfigurationProperty("Name", IsRequired = true)]
        public string Name
        {
            get { return this["Name"] as string; }
        }

        [ConfigurationProperty("ClassName", IsRequired = true)]
        public string ClassName
        {
            get { return this["ClassName"] as string; }
        }

        [ConfigurationProperty("Description")]
        public string Description
        {
            get { return this["Description"] as string; }
        }

        [ConfigurationProperty("Assembly")]
        public string Assembly
        {
            get { return this["Assembly"] as string; }
        }
    }
}
