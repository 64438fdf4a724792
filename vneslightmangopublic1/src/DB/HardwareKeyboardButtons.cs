/*
 * Supplies the same eight default key bindings as HardwareKeyboardButton.GetDefault, in the same
 * order and with the same keys and indexes.
 */
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Input;

namespace vneslightmangopublic1.DB{
  public class HardwareKeyboardButtons
  {
    /// <summary>
    /// Builds a new collection on every call, with Up, Down, Left and Right on the arrow keys,
    /// Start on Enter, Select on left Control, and A and B on Z and X.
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
    /// <summary>
    /// Only readable from outside; only this class can assign it.
    /// </summary>
    public ObservableCollection<HardwareKeyboardButton> Buttons{get;private set;}
  }
}
