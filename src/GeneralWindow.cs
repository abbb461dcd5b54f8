using Engine.UISystem;

namespace GameEntities
{
	/// <summary>
	/// The base of the game's windows: while attached, the window listens to its own bound keys
	/// ([Input] methods, see <see cref="Input"/>).
	/// </summary>
	public class GeneralWindow : Control
	{
		protected override void OnAttach()
		{
			base.OnAttach();
			Input.AddListener( this, null, this );
		}

		protected override void OnDetach()
		{
			Input.RemoveListener( this );
			base.OnDetach();
		}

		protected override bool OnKeyDown( KeyEvent e )
		{
			return Input.DoKeyDown( this, e ) || base.OnKeyDown( e );
		}
	}
}
