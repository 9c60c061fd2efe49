using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The mouse, read from Windows Forms.
/// </summary>
public class InputClass
{
	private Control _owner;

	public InputClass( Control owner)
	{
		_owner = owner;
	}

	/// <summary>
	/// The mouse position in the owner's client area.
	/// </summary>
	public Point GetInputState()
	{
		return _owner.PointToClient( Control.MousePosition);
	}
}

/// <summary>
/// Sound: nothing in the game plays any.
/// </summary>
public class AudioClass
{
}
