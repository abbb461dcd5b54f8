// Stand-in for the game engine's API: Engine.UISystem (a control tree that is ticked, keyed and "rendered"; nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Engine.EntitySystem;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace Engine.UISystem
{
	public enum EKeys
	{
		Escape, Q,
	}

	public class KeyEvent
	{
		public KeyEvent( EKeys key ) { Key = key; }
		public EKeys Key { get; private set; }
	}

	public enum HorizontalAlign
	{
		Left,
		Center,
		Right,
	}

	public class Font
	{
		public string Name { get; internal set; }
		public float Height { get; internal set; }
	}

	public class FontManager
	{
		public static FontManager Instance { get; } = new FontManager();

		public Font LoadFont( string name, float height )
		{
			return new Font { Name = name, Height = height };
		}
	}

	public class LanguageManager
	{
		public static LanguageManager Instance { get; } = new LanguageManager();

		// No dictionaries are loaded: every text is its own translation.
		public string Translate( string group, string text )
		{
			return text;
		}
	}

	// The stand-in screen has the aspect the layouts are made for, so nothing needs correcting.
	public static class AspectRatio
	{
		public static Vec2 Correct( Vec2 value, bool inverse ) { return value; }
		public static Rect Correct( Rect value, bool inverse ) { return value; }
	}

	public class ControlCollection : IEnumerable<EControl>
	{
		readonly EControl owner;
		readonly List<EControl> list = new List<EControl>();

		internal ControlCollection( EControl owner ) { this.owner = owner; }

		public int Count { get { return list.Count; } }
		public EControl this[ int index ] { get { return list[ index ]; } }
		public Control this[ string name ] { get { return list.Find( c => c.Name == name ) as Control; } }

		public void Add( EControl control )
		{
			list.Add( control );
			control.parent = owner;
			control.DoAttach();
		}

		public bool Remove( EControl control )
		{
			if( !list.Remove( control ) )
				return false;
			control.OnDetach();
			control.parent = null;
			return true;
		}

		public IEnumerator<EControl> GetEnumerator() { return list.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
	}

	public class EControl
	{
		public enum ScaleType
		{
			Parent,
			Screen,
			Pixel,
		}

		public struct ScaleValue
		{
			public ScaleType Type;
			public Vec2 Value;

			public ScaleValue( ScaleType type, Vec2 value ) { Type = type; Value = value; }

			public static ScaleValue Parse( string text )
			{
				string[] w = text.Trim().Split( new[] { ' ' }, 2 );
				return new ScaleValue( (ScaleType)Enum.Parse( typeof( ScaleType ), w[ 0 ], true ), Vec2.Parse( w[ 1 ] ) );
			}

			public override string ToString() { return Type + " " + Value; }
		}

		public delegate void TickDelegate( EControl sender, float delta );
		public delegate void RenderUIDelegate( EControl sender, GuiRenderer renderer );
		public delegate void MouseMoveDelegate( EControl sender );

		// The screen the pixel sizes are given for.
		public static readonly Vec2 ScreenPixelSize = new Vec2( 1024, 768 );

		internal EControl parent;
		readonly ControlCollection controls;
		string text;
		float time;
		bool shouldDetach;
		bool resizePending;

		public EControl()
		{
			controls = new ControlCollection( this );
		}

		public event TickDelegate Tick;
		public event RenderUIDelegate RenderUI;
		public event MouseMoveDelegate MouseMove;

		public string Name { get; set; }
		public ControlCollection Controls { get { return controls; } }
		public object UserData { get; set; }
		public bool Visible { get; set; } = true;
		public bool MouseCover { get; set; }
		public ColorValue ColorMultiplier { get; set; } = new ColorValue( 1, 1, 1, 1 );
		public ScaleValue Position { get; set; }
		public ScaleValue Size { get; set; } = new ScaleValue( ScaleType.Parent, new Vec2( 1, 1 ) );
		public float Time { get { return time; } }

		// A text change lays the control out again (OnResize) before its next tick.
		public string Text
		{
			get { return text; }
			set
			{
				if( text != value )
					resizePending = true;
				text = value;
			}
		}

		public void ResetTime()
		{
			time = 0;
		}

		public void SetShouldDetach()
		{
			shouldDetach = true;
		}

		public Rect GetScreenRectangle()
		{
			Rect p = parent != null ? parent.GetScreenRectangle() : new Rect( 0, 0, 1, 1 );
			Vec2 position = ToScreen( Position, p ) + new Vec2( p.Left, p.Top );
			Vec2 size = ToScreen( Size, p );
			return new Rect( position.X, position.Y, position.X + size.X, position.Y + size.Y );
		}

		public Vec2 GetScreenSize()
		{
			Rect r = GetScreenRectangle();
			return new Vec2( r.Right - r.Left, r.Bottom - r.Top );
		}

		static Vec2 ToScreen( ScaleValue value, Rect parent )
		{
			if( value.Type == ScaleType.Pixel )
				return new Vec2( value.Value.X / ScreenPixelSize.X, value.Value.Y / ScreenPixelSize.Y );
			if( value.Type == ScaleType.Screen )
				return value.Value;
			return value.Value * new Vec2( parent.Right - parent.Left, parent.Bottom - parent.Top );
		}

		protected virtual void OnAttach() { }
		protected internal virtual void OnDetach() { }
		protected virtual void OnTick( float delta ) { }
		protected virtual void OnResize() { }
		protected virtual bool OnKeyDown( KeyEvent e ) { return false; }
		protected virtual bool OnKeyUp( KeyEvent e ) { return false; }

		internal void DoAttach()
		{
			time = 0;
			OnAttach();
		}

		internal void DoTick( float delta )
		{
			time += delta;
			if( resizePending )
			{
				resizePending = false;
				OnResize();
			}
			OnTick( delta );
			if( Tick != null )
				Tick( this, delta );
			foreach( EControl child in new List<EControl>( controls ) )
				child.DoTick( delta );
			foreach( EControl child in new List<EControl>( controls ) )
				if( child.shouldDetach )
					controls.Remove( child );
		}

		internal void DoRenderUI( GuiRenderer renderer )
		{
			if( !Visible )
				return;
			if( RenderUI != null )
				RenderUI( this, renderer );
			foreach( EControl child in new List<EControl>( controls ) )
				child.DoRenderUI( renderer );
		}

		internal void DoMouseMove()
		{
			if( !Visible )
				return;
			if( MouseMove != null )
				MouseMove( this );
			foreach( EControl child in new List<EControl>( controls ) )
				child.DoMouseMove();
		}

		// Keys go to the top-most visible control first, then down to its parents.
		public bool DoKeyDown( KeyEvent e )
		{
			for( int i = controls.Count - 1; i >= 0; i-- )
				if( controls[ i ].Visible && controls[ i ].DoKeyDown( e ) )
					return true;
			return OnKeyDown( e );
		}

		public bool DoKeyUp( KeyEvent e )
		{
			for( int i = controls.Count - 1; i >= 0; i-- )
				if( controls[ i ].Visible && controls[ i ].DoKeyUp( e ) )
					return true;
			return OnKeyUp( e );
		}

		public override string ToString()
		{
			return ( Name ?? GetType().Name ) + ( text != null ? " \"" + text + "\"" : "" ) + " at " + Position + " alpha " +
				ColorMultiplier.Alpha + ( Visible ? "" : " hidden" );
		}
	}

	public class Control : EControl
	{
	}

	public class TextBox : Control
	{
		public Font Font { get; set; }
		public HorizontalAlign TextHorizontalAlign { get; set; }
	}

	public class ETextBox : TextBox
	{
	}

	// The screen: the root of the control tree, ticked and rendered on every engine tick of the world it belongs to.
	public class ScreenControlManager : EControl
	{
		static ScreenControlManager instance;
		EntitySystemWorld world;
		Vec2 mousePosition;

		public static ScreenControlManager Instance
		{
			get
			{
				if( instance == null || instance.world != EntitySystemWorld.Instance )
				{
					if( instance != null )
						instance.Shutdown();
					instance = new ScreenControlManager { world = EntitySystemWorld.Instance };
					EngineApp.Instance.Tick += instance.EngineTick;
				}
				return instance;
			}
		}

		void Shutdown()
		{
			EngineApp.Instance.Tick -= EngineTick;
			for( int i = Controls.Count - 1; i >= 0; i-- )
				Controls.Remove( Controls[ i ] );
		}

		void EngineTick( float delta )
		{
			if( world != EntitySystemWorld.Instance )
			{
				Shutdown();
				return;
			}
			if( mousePosition != EngineApp.Instance.MousePosition )
			{
				mousePosition = EngineApp.Instance.MousePosition;
				DoMouseMove();
			}
			DoTick( delta );
			DoRenderUI( LastRenderer = new GuiRenderer() );
		}

		// The renderer of the last frame drawn, with the quads asked for in it.
		public GuiRenderer LastRenderer { get; private set; }
	}

	// Builds controls from a .gui file under Data/: a "control CLASS" block with name, position and size
	// ("Pixel 0 768", "Screen 0.5 0.5", "Parent 1 1"), colorMultiplier, and child "control" blocks.
	public class ControlDeclarationManager
	{
		public static ControlDeclarationManager Instance { get; } = new ControlDeclarationManager();

		public Control CreateControl( string fileName )
		{
			string error;
			TextBlock block = TextBlock.Parse( File.ReadAllText( VirtualFileSystem.GetRealPathByVirtual( fileName ) ), out error );
			if( block == null )
			{
				Log.Error( "ControlDeclarationManager: " + fileName + ": " + error );
				return null;
			}
			return Create( block.FindChild( "control" ) );
		}

		static Control Create( TextBlock block )
		{
			Control control = (Control)Activator.CreateInstance( typeof( Control ).Assembly.GetType( "Engine.UISystem." + block.Data, true ) );
			control.Name = block.GetAttribute( "name" );
			if( block.IsAttributeExist( "position" ) )
				control.Position = EControl.ScaleValue.Parse( block.GetAttribute( "position" ) );
			if( block.IsAttributeExist( "size" ) )
				control.Size = EControl.ScaleValue.Parse( block.GetAttribute( "size" ) );
			if( block.IsAttributeExist( "colorMultiplier" ) )
				control.ColorMultiplier = ColorValue.Parse( block.GetAttribute( "colorMultiplier" ) );
			foreach( TextBlock child in block.Children )
				control.Controls.Add( Create( child ) );
			return control;
		}
	}
}

namespace Engine.Renderer
{
	// Records the quads asked for; draws nothing.
	public class GuiRenderer
	{
		public List<KeyValuePair<Rect, ColorValue>> Quads { get; } = new List<KeyValuePair<Rect, ColorValue>>();

		public void AddQuad( Rect rectangle, ColorValue color )
		{
			Quads.Add( new KeyValuePair<Rect, ColorValue>( rectangle, color ) );
		}
	}
}
