/*
 * Item type that holds a log's path and its text lines, and both are serialized with the type.
 */
#region Using Directives

using System.Drawing.Design;
using Engine.FileSystem;
using Engine.EntitySystem;
using System.ComponentModel;
using Engine.Utils;

#endregion

namespace GameEntities
{
    public class LogItemType : ItemType
    {
        [FieldSerialize]
        string _logPath;
        [FieldSerialize]
        string[] _logText;

        /// <summary>
        /// The path is edited with the sound UI type editor, so in the editor it is picked the same
        /// way as a sound resource.
        /// </summary>
        [Editor( typeof( EditorSoundUITypeEditor ), typeof( UITypeEditor ) )]
        public string LogPath
        {
            get { return _logPath; }
            set
            {
                _logPath = value;
            }
        }

        public string[] LogText
        {
            get { return _logText; }
            set { _logText = value; }
        }
    }
}
