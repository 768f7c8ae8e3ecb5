using System;
using System.Collections.Generic;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix1_1.Configuration
{
	/// <summary>
	/// Implémentation de l'interface IInitialisable
	/// </summary>
	[ConfigTypeName("_IInitializableNotif")]
	class IInitializableNotif : IInitializable
	{
        #region Membres

		/// <summary>
		/// Raised by nothing in this class; subscribers never receive a change notification from
		/// it.
		/// </summary>
		public event EventHandler<PropertyChangeEventArgs> PropertyChanged;
		private List<String> propertyKeys;
		private readonly Dictionary<String, String> propertyValues;

		#endregion

        #region Constructeurs

		/// <summary>
		/// Constructeur principal
		/// </summary>
		public IInitializableNotif()
		{
			propertyValues = new Dictionary<String, String>();
		}

		#endregion

        #region IInitializable membres

		/// <summary>
		/// Implementation de la propriété Name de IInitializable
		/// </summary>
		public String Name
		{
			get
			{
				return "Notification";
			}
		}

		/// <summary>
		/// Implementation de la méthode GetPropertyKeys
		/// </summary>
		/// <returns>Une liste contenant les categories des notifications</returns>
		public List<String> GetPropertyKeys()
		{
			// Keys are read once from the group list and cached; later configuration changes are
			// not picked up.
			if (propertyKeys == null)
			{   
				propertyKeys = new List<String>();
                List<NotificationItem> notifItems = NotificationConfigHelper.Get().GetNotificationGroups();
                foreach (NotificationItem item in notifItems)
                {
                    propertyKeys.Add(item.Name);
                }
			}
			return propertyKeys;
		}

		/// <summary>
		/// Implementation de la méthode GetValue
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public String GetValue(String key)
		{
			Assert.IsValid(key);
			// GetPropertyKeys must have run first, otherwise propertyKeys is null here; a listed
			// key with no stored value throws KeyNotFoundException.
			if (propertyKeys.Contains(key)) return propertyValues[key];
			// Unknown categories read as "0", meaning every item in them is hidden.
			return "0";
		}

		/// <summary>
		/// Implementation de la méthode SetValue
		/// </summary>
		public void SetValue(String key, String value)
		{
			Assert.IsValid(key);
            string notifValue = value;

            // A null value means "use defaults": each item's bit is set unless its DEFAULT
            // attribute is "0". Items at positions 0 and 3 with no DEFAULT give 1 + 8 = 9.
            if (notifValue == null)
            {
                int valueInt = 0;
                IList<NotificationItem> items = NotificationConfigHelper.Get().GetSubItems(key);
                if (items != null && items.Count > 0)
                {
                    bool condition;
                    foreach (NotificationItem item in items)
                    {
                        condition = true;
                        // Group nodes carry position -1 and never contribute a bit.
                        if (!item.IsGroup)
                        {
                            if (item.Attributes.ContainsKey("DEFAULT"))
                            {
                                if (item.Attributes["DEFAULT"] == "0")
                                    condition = false;
                            }
                            if (condition)
                                valueInt += (int)Math.Pow(2, item.Position);
                        }
                    }
                }
                notifValue = valueInt.ToString();
            }
            
			// Overwrites an existing value so repeated loads never fail on a duplicate key.
			if (propertyValues.ContainsKey(key))
				propertyValues[key] = notifValue;
			else
			{
				propertyValues.Add(key, notifValue);
			}
		}

		/// <summary>
		/// Implementation de la méthode IsPersistant
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public Boolean IsPersistent(String key)
		{
			// Every notification category is saved with the configuration.
			return true;
		}
		
		/// <summary> 
		/// The method BeginInit of IInitializable
		/// </summary>
		public void BeginInit()
		{
		}

		/// <summary> 
		/// The method EndInit of IInitializable
		/// </summary>
		public void EndInit()
		{
		}

		/// <summary> 
		/// The method GetIInitialisableList of IInitializable 	
		/// </summary>
		public List<IInitializable> GetIInitializableList()
		{
			// No child initializables; the tree of categories is flat at this level.
			return new List<IInitializable>();
		}
        #endregion
	}
}
