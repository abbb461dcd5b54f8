// Stand-in for the game engine's API: sound. Nothing is heard; what is played is recorded.

namespace Engine.SoundSystem
{
	public enum SoundMode
	{
		None = 0,
		Mode3D = 1,
		Stream = 2,
		Loop = 4,
	}

	public class Sound
	{
		public string Name { get; internal set; }
		public SoundMode Mode { get; internal set; }
	}

	public class ChannelGroup
	{
		public bool Pause { get; set; }
	}

	public class VirtualChannel
	{
		bool stopped;
		public Sound CurrentSound { get; internal set; }
		public float Volume { get; set; }
		public bool IsStopped() { return stopped; }
		public void Stop() { stopped = true; }
	}

	public class SoundWorld
	{
		static SoundWorld instance;
		public static SoundWorld Instance { get { return instance ?? ( instance = new SoundWorld() ); } }

		public string LastSoundPlayed { get; private set; }

		public Sound SoundCreate( string name, SoundMode mode )
		{
			if( string.IsNullOrEmpty( name ) )
				return null;
			return new Sound { Name = name, Mode = mode };
		}

		public VirtualChannel SoundPlay( Sound sound, ChannelGroup group, float priority )
		{
			if( sound == null )
				return null;
			LastSoundPlayed = sound.Name;
			System.Console.WriteLine( "Sound: " + sound.Name );
			return new VirtualChannel { CurrentSound = sound, Volume = 1 };
		}
	}
}
