using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

/// <summary>
/// The window of the game: it makes the device on itself, has the sample build its objects, and
/// rebuilds them whenever the device is reset.
/// </summary>
public class GraphicsSample : Form
{
	protected Device device;

	public void CreateGraphicsSample()
	{
		// Render's projection is 640x480.
		ClientSize = new Size( 640, 480);
		Show();
		PresentParameters present_params = new PresentParameters();
		present_params.Windowed = true;
		present_params.SwapEffect = SwapEffect.Discard;
		device = new Device( 0, DeviceType.Hardware, this, CreateFlags.SoftwareVertexProcessing, present_params);
		InitializeDeviceObjects();
		device.DeviceReset += new EventHandler( RestoreDeviceObjects);
	}

	/// <summary>
	/// A loop rather than a timer: Render may show a modal box and must not be entered again
	/// while it is open. Render closes the window to quit.
	/// </summary>
	public void Run()
	{
		while( Created)
		{
			Render();
			if( Created)
				device.Present();
			Application.DoEvents();
		}
	}

	protected virtual void InitializeDeviceObjects() {}
	protected virtual void RestoreDeviceObjects( object sender, EventArgs e) {}
	protected virtual void Render() {}
}
