/*
 * Base for camera handlers bound to the current map's game window. SetAttached makes this the
 * map's one active handler, detaches the previous one, and routes input, tick, render and
 * mouse-move events to virtual hooks. SetDetached unhooks them only while this handler is active.
 */
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.UISystem;

namespace GameEntities
{
	public abstract class CameraTypeHandler
	{
		public static Degree Fov;

		EControl owner;

		/////////////////////////////////////////

		protected GeneralWindow Owner
		{
			get { return (GeneralWindow)owner; }
		}

		/////////////////////////////////////////

		protected void SetDetached()
		{
			// Only the active handler unhooks, so a handler that was already replaced does not
			// remove its events twice.
			if( GameMap.Instance.CameraTypeHandler != this )
				return;
			Input.RemoveListener( this );
			Owner.Tick -= OnTick;
			owner.RenderUI -= OnRender;
			owner.MouseMove -= OnMouseMove;
		}

		public void SetAttached()
		{
			// Rebinds only when the window changed, so reattaching to the same window adds no
			// extra Destroying handler.
			if( owner != GameMap.Instance.GameWindow )
			{
				GameMap.Instance.Destroying += OnMapDestroying;
				owner = GameMap.Instance.GameWindow;
				OnOwnerAttach( owner );
			}

			if( GameMap.Instance.CameraTypeHandler != null )
				GameMap.Instance.CameraTypeHandler.SetDetached();

			GameMap.Instance.CameraTypeHandler = this;

			Input.AddListener( this, null, owner );

			Owner.Tick += OnTick;
			owner.RenderUI += OnRender;
			owner.MouseMove += OnMouseMove;
		}

		protected virtual void OnOwnerAttach( EControl owner )
		{
		}

		protected virtual void OnTick( EControl owner, float delta )
		{
		}

		protected virtual void OnRender( EControl owner, Engine.Renderer.GuiRenderer renderer )
		{
		}

		protected virtual void OnMouseMove( EControl owner )
		{
		}

		protected virtual void OnMapDestroying( Entity map )
		{
		}

		public virtual bool ResetCamera( string value )
		{
			return false;
		}
	}
}
