// Stand-in for the game engine's API: Engine.FileSystem (virtual paths are relative to the Data folder).
using System;
using System.IO;

namespace Engine.FileSystem
{
	public static class VirtualFileSystem
	{
		public static string ResourceDirectoryPath { get; internal set; } = "";

		public static string ExecutableDirectoryPath
		{
			get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd( '/', '\\' ); }
		}

		public static string GetRealPathByVirtual( string path )
		{
			return Path.IsPathRooted( path ) ? path : Path.Combine( ResourceDirectoryPath, path );
		}
	}

	public static class VirtualFile
	{
		public static bool Exists( string path )
		{
			return File.Exists( VirtualFileSystem.GetRealPathByVirtual( path ) );
		}
	}
}
