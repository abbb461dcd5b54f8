// Stand-in for the game engine's API: Engine.Utils (text blocks and editor helpers).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;

namespace Engine.Utils
{
	public class TextBlock
	{
		public sealed class Attribute
		{
			public string Name { get; internal set; }
			public string Value { get; internal set; }
		}

		string name = "";
		string data = "";
		List<TextBlock> children = new List<TextBlock>();
		List<Attribute> attributes = new List<Attribute>();

		public string Name { get { return name; } set { name = value ?? ""; } }
		public string Data { get { return data; } set { data = value ?? ""; } }
		public IList<TextBlock> Children { get { return children.AsReadOnly(); } }

		public TextBlock FindChild( string name )
		{
			foreach( TextBlock child in children )
				if( child.name == name )
					return child;
			return null;
		}

		public TextBlock AddChild( string name, string data = "" )
		{
			TextBlock child = new TextBlock { Name = name, Data = data };
			children.Add( child );
			return child;
		}

		public bool IsAttributeExist( string name )
		{
			return attributes.Exists( a => a.Name == name );
		}

		public string GetAttribute( string name, string defaultValue = "" )
		{
			Attribute attribute = attributes.Find( a => a.Name == name );
			return attribute != null ? attribute.Value : defaultValue;
		}

		public void SetAttribute( string name, string value )
		{
			Attribute attribute = attributes.Find( a => a.Name == name );
			if( attribute == null )
				attributes.Add( attribute = new Attribute { Name = name } );
			attribute.Value = value ?? "";
		}

		public static TextBlock Parse( string text, out string errorString )
		{
			TextBlock root = new TextBlock();
			int pos = 0;
			errorString = root.ParseBody( text, ref pos, true );
			return errorString == null ? root : null;
		}

		static bool IsSpace( char c )
		{
			return c == ' ' || c == '\t' || c == '\r';
		}

		static void SkipSpaces( string text, ref int pos, bool newLines )
		{
			while( pos < text.Length )
			{
				if( IsSpace( text[ pos ] ) || ( newLines && text[ pos ] == '\n' ) )
					pos++;
				else if( newLines && string.CompareOrdinal( text, pos, "//", 0, 2 ) == 0 )
					while( pos < text.Length && text[ pos ] != '\n' )
						pos++;
				else
					break;
			}
		}

		static string ReadValue( string text, ref int pos, string stops )
		{
			if( pos < text.Length && text[ pos ] == '"' )
			{
				StringBuilder builder = new StringBuilder();
				for( pos++; pos < text.Length && text[ pos ] != '"'; pos++ )
				{
					if( text[ pos ] == '\\' && pos + 1 < text.Length )
						pos++;
					builder.Append( text[ pos ] );
				}
				pos++;
				return builder.ToString();
			}
			int start = pos;
			while( pos < text.Length && text[ pos ] != '\n' && stops.IndexOf( text[ pos ] ) < 0 )
				pos++;
			return text.Substring( start, pos - start ).Trim();
		}

		string ParseBody( string text, ref int pos, bool root )
		{
			while( true )
			{
				SkipSpaces( text, ref pos, true );
				if( pos >= text.Length )
					return root ? null : "Unexpected end of text in block \"" + name + "\"";
				if( text[ pos ] == '}' )
				{
					pos++;
					return root ? "Unexpected \"}\"" : null;
				}
				string key = ReadValue( text, ref pos, " \t\r={}" );
				if( key == "" )
					return "Name expected at position " + pos;
				SkipSpaces( text, ref pos, false );
				if( pos < text.Length && text[ pos ] == '=' )
				{
					pos++;
					SkipSpaces( text, ref pos, false );
					SetAttribute( key, ReadValue( text, ref pos, "}" ) );
					continue;
				}
				string childData = ReadValue( text, ref pos, "{}" );
				SkipSpaces( text, ref pos, true );
				if( pos >= text.Length || text[ pos ] != '{' )
					return "\"{\" expected after \"" + key + "\"";
				pos++;
				string error = AddChild( key, childData ).ParseBody( text, ref pos, false );
				if( error != null )
					return error;
			}
		}

		public override string ToString()
		{
			return name + " " + data;
		}
	}

	public class CollectionTypeConverter : TypeConverter
	{
	}

	public class EditorSoundUITypeEditor : UITypeEditor
	{
	}

	public class EditorMaterialUITypeEditor : UITypeEditor
	{
	}

	public class EditorTextureUITypeEditor : UITypeEditor
	{
	}

	public class FileBrowsingEditor : UITypeEditor
	{
		[AttributeUsage( AttributeTargets.Property )]
		public class ExtensionAttribute : System.Attribute
		{
			public ExtensionAttribute( string[] extensions ) { }
		}
	}
}
