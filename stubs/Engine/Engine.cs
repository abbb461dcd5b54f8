// Stand-in for the game engine's API: Engine root (log, application, console).
using System;
using Engine.MathEx;
using Engine.SoundSystem;

namespace Engine
{
	public static class Log
	{
		public static void Warning( string text )
		{
			Console.Out.WriteLine( "Warning: " + text );
		}

		public static void Error( string text )
		{
			Console.Out.WriteLine( "Error: " + text );
		}

		public static void Fatal( string text )
		{
			Console.Out.WriteLine( "Fatal: " + text );
		}

		public static void FatalAsException( string text )
		{
			Fatal( text );
			throw new Exception( text );
		}
	}

	public class EngineApp
	{
		public delegate void TickDelegate( float delta );

		static EngineApp instance = new EngineApp();
		ChannelGroup defaultSoundChannelGroup = new ChannelGroup();

		public static EngineApp Instance { get { return instance; } }

		public event TickDelegate Tick;

		public bool MouseRelativeMode { get; set; }
		/// <summary>
		/// Both editor flags are fixed at false in this stub, whereas the engine's EngineApp
		/// reports true when running inside its map or resource editor.
		/// </summary>
		public bool IsMapEditor { get { return false; } }
		public bool IsResourceEditor { get { return false; } }
		public Vec2 MousePosition { get; set; }
		public ChannelGroup DefaultSoundChannelGroup { get { return defaultSoundChannelGroup; } }

		internal void DoTick( float delta )
		{
			if( Tick != null )
				Tick( delta );
		}
	}
}

namespace Engine.EntitySystem
{
	public class EngineConsole
	{
		static EngineConsole instance = new EngineConsole();

		public static EngineConsole Instance { get { return instance; } }

		public void Print( string text )
		{
			Console.Out.WriteLine( text );
		}
	}
}
