/*
 * Defines one stored key binding that maps an emulator button name and index to a keyboard key, as
 * a LINQ to SQL row that raises change events. Each property setter does nothing when the value is
 * unchanged; otherwise it raises PropertyChanging, writes the field, then raises PropertyChanged.
 * GetDefault builds the starting set of eight bindings, with indexes 0 to 7 in that order.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Input;

namespace vneslightmangopublic1.DB
{
	[Table]
	public class HardwareKeyboardButton: INotifyPropertyChanging, INotifyPropertyChanged
	{   
		/// <summary>
		/// Number of bindings, which matches the eight entries GetDefault creates.
		/// </summary>
		public const int Count = 8;
		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String propertyName)
		{
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		public event PropertyChangingEventHandler PropertyChanging;
		/// <summary>
		/// Raised before the field is written, so listeners such as LINQ to SQL change tracking can
		/// still read the old value.
		/// </summary>
		private void NotifyPropertyChanging(String propertyName)
		{
			if (null != PropertyChanging)
			{
				PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
			}
		}
		private int _pkIndex;
		/// <summary>
		/// The database generates this key on insert, and AutoSync.OnInsert reads the new value
		/// back into the object after the insert.
		/// </summary>
		[Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
		public int PKIndex
		{
			get
			{
				return _pkIndex;
			}
			set
			{
				if (value != _pkIndex)
				{
					NotifyPropertyChanging("PKIndex");            
					_pkIndex = value;
					NotifyPropertyChanged("PKIndex");
				}
			}
		}
		
		private int _index;
		/// <summary>
		/// Position of the binding among the buttons, 0 to 7 in the default set.
		/// </summary>
		[Column]
		public int Index
		{
			get
			{
				return _index;
			}
			set
			{
				if (value != _index)
				{
					NotifyPropertyChanging("Index");            
					_index = value;
					NotifyPropertyChanged("Index");
				}
			}
		}
		
		private string _name;
		[Column]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// String inequality compares by value, so setting the same text again raises no
				// events.
				if (value != _name)
				{
					NotifyPropertyChanging("Name");            
					_name = value;
					NotifyPropertyChanged("Name");
				}
			}
		}

		private Keys _key;
		[Column]
		public Keys Key
		{
			get
			{
				return _key;
			}
			set
			{
				if (value != _key)
				{
					NotifyPropertyChanging("Key");            
					_key = value;
					NotifyPropertyChanged("Key");
				}
			}
		}

    public HardwareKeyboardButton() {}

    /// <summary>
    /// Returns a new collection each call, so callers can edit or store it without touching another
    /// caller's copy; for example, Start is bound to Enter with Index 4.
    /// </summary>
    static public ObservableCollection<HardwareKeyboardButton> GetDefault()
    {
      ObservableCollection<HardwareKeyboardButton> result = new ObservableCollection<HardwareKeyboardButton>();
			result.Add(new HardwareKeyboardButton(){ Name = "Up", Key = Keys.Up, Index = 0 });
			result.Add(new HardwareKeyboardButton(){ Name = "Down", Key = Keys.Down, Index = 1 });
      result.Add(new HardwareKeyboardButton(){ Name = "Left", Key = Keys.Left, Index = 2 });
      result.Add(new HardwareKeyboardButton(){ Name = "Right", Key = Keys.Right, Index = 3 });
			result.Add(new HardwareKeyboardButton(){ Name = "Start", Key = Keys.Enter, Index = 4 });
      result.Add(new HardwareKeyboardButton(){ Name = "Select", Key = Keys.LeftControl, Index = 5 });
      result.Add(new HardwareKeyboardButton(){ Name = "A", Key = Keys.Z, Index = 6 });
			result.Add(new HardwareKeyboardButton(){ Name = "B", Key = Keys.X, Index = 7 });
      return result;
    }
	}
}
