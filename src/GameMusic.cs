/*
 * Plays one streamed music file at a time. Starting a track first stops the channel kept from the
 * last one, and stopping clears it so a second stop does nothing.
 */
using Engine;
using Engine.SoundSystem;

namespace GameEntities
{
	/// <summary>
	/// The game's music player: one track at a time.
	/// </summary>
	public static class GameMusic
	{
		static VirtualChannel channel;

		public static void MusicPlay( string fileName, bool loop )
		{
			MusicStop();
			Sound sound = SoundWorld.Instance.SoundCreate( fileName, loop ? SoundMode.Stream | SoundMode.Loop : SoundMode.Stream );
			channel = SoundWorld.Instance.SoundPlay( sound, EngineApp.Instance.DefaultSoundChannelGroup, 1 );
		}

		public static void MusicStop()
		{
			if( channel != null )
				channel.Stop();
			channel = null;
		}
	}
}
