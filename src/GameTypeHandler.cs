/*
 * Makes one handler at a time the active game mode on the map's game window. Attaching detaches
 * the previous handler, registers input and hooks the window's tick, render and mouse events to
 * virtual callbacks that subclasses override. When the owner window changes, it subscribes to map
 * destruction, which reloads the settings type from its file.
 */
using System.Xml.Serialization;
using Engine;

namespace GameEntities
{
	//
	//  game mode type handler
	//
	public abstract partial class GameTypeHandler
	{
		GeneralWindow owner;
		protected SetStringDelegate SetDefaultCursor;
		Engine.UISystem.EControl gui;

		protected GeneralWindow Owner
		{
			get { return owner; }
		}

		public Engine.UISystem.EControl GUI
		{
			get { return gui; }
			protected set { gui = value; }
		}

		protected void SetDetached()
		{
			// This callback runs even when this handler is not the active one; only the active
			// handler gets unhooked below.
			OnSetDetached( owner );

			if( GameMap.Instance.GameTypeHandler != this )
				return;

			Input.RemoveListener( this );

			owner.Tick -= OnTick;
			owner.RenderUI -= OnRender;
			owner.MouseMove -= OnMouseMove;

			if( GUI != null )
				GUI.Visible = false;
		}

		public void SetAttached( SetStringDelegate SetDefaultCursor )
		{
			this.SetDefaultCursor = SetDefaultCursor;

			// Runs only when the window changes, so re-attaching to the same window adds no
			// duplicate Destroying subscriptions.
			if( owner != GameMap.Instance.GameWindow )
			{
				GameMap.Instance.Destroying += OnMapDestroying;
				GameMap.Instance.Destroying += Map_Destroying;

				owner = GameMap.Instance.GameWindow;

				OnOwnerAttach( owner );
			}

			OnSetAttached( owner );

			// If this handler is already active, it is unhooked here and rehooked below, so its
			// events are never subscribed twice.
			if( GameMap.Instance.GameTypeHandler != null )
				GameMap.Instance.GameTypeHandler.SetDetached();

			GameMap.Instance.GameTypeHandler = this;
			Input.AddListener( this, null, owner );

			owner.Tick += OnTick;
			owner.RenderUI += OnRender;
			owner.MouseMove += OnMouseMove;

			if( GUI != null )
				GUI.Visible = true;
		}

		private void Map_Destroying( Engine.EntitySystem.Entity entity )
		{
			// Unsubscribing makes the reload run once per subscription.
			entity.Destroying -= Map_Destroying;

			GameWorldType worldType = (GameWorldType)Engine.EntitySystem.EntitySystemWorld.Instance.DefaultWorldType;
			// This is checked before the reload because the map's settings are replaced
			// afterwards.
			bool worldUsesOtherSettings = worldType.Settings != GameMap.Settings;

			string filePath = GameMap.Settings.FilePath;
			Engine.EntitySystem.EntityTypes.Instance._ManualUnloadType( GameMap.Settings );
			SettingsType settings = (SettingsType)Engine.EntitySystem.EntityTypes.Instance._ManualLoadType( filePath );
			GameMap.Settings = settings;

			if( !worldUsesOtherSettings )
				worldType.Settings = settings;
		}

		protected virtual void OnOwnerAttach(Engine.UISystem.EControl owner)
		{
		}

		protected virtual void OnSetAttached(Engine.UISystem.EControl owner)
		{
		}

		protected virtual void OnSetDetached(Engine.UISystem.EControl owner)
		{
		}

		protected virtual void OnTick(Engine.UISystem.EControl owner, float delta)
		{
		}

		protected virtual void OnRender(Engine.UISystem.EControl owner, Engine.Renderer.GuiRenderer renderer)
		{
		}

		protected virtual void OnMouseMove(Engine.UISystem.EControl owner)
		{
		}

		protected virtual void OnMapDestroying(Engine.EntitySystem.Entity map)
		{
		}

		public virtual Unit EmphasizedObject
		{
			get { return null; }
		}
	}
}
