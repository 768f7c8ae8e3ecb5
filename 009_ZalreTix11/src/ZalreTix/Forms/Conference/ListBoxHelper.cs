using System;
using ZalreTix.Client.PM;
using CustomUIControls;

namespace ZalreTix.Forms.Conference
{
	/// <summary>
	/// Conteneur de haut niveau, sur le modèle des PMCollection,
	/// mais qui dans ce cas, travaille sur les ListBoxItems contenus dans la ContactListBox.
	/// La bibliothèque Aga a un modèle qui va dans le même sens, à savoir que ses objets Container
	/// ont une méthode Find.
	/// Ce conteneur spécialisé contient des éléments ayant une méthode Id de type Guid.
	/// </summary>
	internal class ListBoxHelper : ControlHelper
	{
		#region Private fields
		private System.Windows.Forms.ListBox _listBox;
		#endregion
		
		#region Constructor
		public ListBoxHelper(System.Windows.Forms.ListBox listBox)
		{
			if (listBox == null)
				throw new ArgumentNullException("listBox");

			_listBox = listBox;
		}
		#endregion

		#region Public methods
		public override void Add(IPMObject obj)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			// Items are unique by Id. Adding an object whose Id is already present does nothing,
			// even when it is a different instance.
			if (this.Contains(obj.Id))
			    return;
				
			_listBox.Items.Add(obj);
		}

		public override void Remove(IPMObject obj)
		{
			// Matching is by Id, so the item removed may be another instance than obj.
			object foundItem = this[obj.Id];
			
			if (foundItem != null)
				_listBox.Items.Remove(foundItem);
		}

		public override bool Contains(System.Guid oid)
		{
			return (this[oid] != null);
		}

		public override IPMObject this[System.Guid oid]
		{
			get
			{
				IPMObject ipmObject = FindItem(oid);
				if (ipmObject == null) return null;
				return ipmObject;
			}
		}

		private IPMObject FindItem(System.Guid oid)
		{
			IPMObject foundItem = null;

			if (_listBox.Items.Count != 0)
			{
				// Every item must be an IPMObject or the cast throws. The scan never stops early,
				// so the last matching item wins.
				foreach (IPMObject ipmObject in _listBox.Items)
					if (ipmObject.Id == oid) 
						foundItem = ipmObject;
			}

			return foundItem;
		}

		public override object FindContainer(System.Guid oid)
		{
			// C'est un conteneur de bas niveau. Il n'est pas censé contenir d'autres conteneurs,
			// il n'y a donc rien à chercher.
			return null;
		}

		public override IPMObject this[int i]
		{
			get
			{
				// Valid indexes run from 0 to Count - 1.
				if (i < 0 || i > _listBox.Items.Count - 1)
					throw new ArgumentOutOfRangeException("i");

				return (IPMObject)_listBox.Items[i];
			}
		}
		#endregion
	}
}
