/*
 * Holds the per-type scope settings a weapon type exposes in the editor: whether it has a scope,
 * whether it fires automatically, magnification, an accuracy factor, a mouse-look slowdown, and
 * the HUD texture, sound and animation names used when the scope is activated. Each value sits in
 * a serialized field whose starting value matches its DefaultValue, so the editor treats an
 * untouched value as the default.
 */
using Engine.EntitySystem;
using System.ComponentModel;
using Engine.Utils;
using Engine.Renderer;

namespace GameEntities
{
	/// <summary>
	/// Defines a <see cref="GameEntities.ScopeType"/> object.
	/// </summary>
	public class ScopeType : DynamicType
	{
		[FieldSerialize]
		bool withScope = false;
		[Description( "Есть ли прицел?" )]
		[DefaultValue( false )]
		public bool WithScope
		{
			get { return withScope; }
			set { withScope = value; }
		}

		[FieldSerialize]
		bool auto = true;
		[Description( "Автоматическое ли оружие?" )]
		[DefaultValue( true )]
		public bool Auto
		{
			get { return auto; }
			set { auto = value; }
		}

		/// <summary>
		/// The field itself also carries DefaultValue(3), matching both its starting value and the
		/// property's attribute.
		/// </summary>
		[FieldSerialize]
		[DefaultValue( 3 )]
		int xScope = 3;
		[Description( "Во сколько раз увеличение?" )]
		[DefaultValue( 3 )]
		public int XScope
		{
			get { return xScope; }
			set { xScope = value; }
		}

		[FieldSerialize]
		[DefaultValue(10)]
		int scopExGuidance = 10;
		[Description( "Во сколько раз увеличиваецо точность?" )]
		[DefaultValue(10)]
		public int ScopExGuidance
		{
			get { return scopExGuidance; }
			set { scopExGuidance = value; }
		}

		[FieldSerialize]
		[DefaultValue( "scope" )]
		string scopeHud = "scope";
		/// <summary>
		/// The editor opens a texture picker for this value, and the name defaults to "scope".
		/// </summary>
		[Description( "Худ прицела" )]
		[DefaultValue( "scope" )]
		[Editor( typeof( EditorTextureUITypeEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		public string ScopHud
		{
			get { return scopeHud; }
			set { scopeHud = value; }
		}

		[FieldSerialize]
		[DefaultValue( 50 )]
		int scopeXVelosity = 50;
		[Description( "Крастность замедление в режиме прицела (обзор мышью)" )]
		[DefaultValue( 50 )]
		public int ScopeXVelosity
		{
			get { return scopeXVelosity; }
			set { scopeXVelosity = value; }
		}

		/// <summary>
		/// Starts at the default the attribute says, so a type saved with that sound keeps it.
		/// </summary>
		[FieldSerialize]
		[DefaultValue( "scope" )]
		string scopeSound = "scope";
		[Description( "Звук при активизации прицела" )]
		[DefaultValue( "scope" )]
		[Editor( typeof( EditorSoundUITypeEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		public string ScopeSound
		{
			get { return scopeSound; }
			set { scopeSound = value; }
		}

		[FieldSerialize]
		[DefaultValue( "scope" )]
		string scopeAnim = "scope";
		[Description( "Анимация при активизации прицела" )]
		[DefaultValue( "scope" )]
		public string ScopeAnim
		{
			get { return scopeAnim; }
			set { scopeAnim = value; }
		}

		/// <summary>
		/// Serialized but hidden from the property grid, so it can only be set from code.
		/// </summary>
		[FieldSerialize]
		bool scopeG = false;
		[Browsable(false)]
		public bool ScopeG
		{
			get { return scopeG; }
			set { scopeG = value; }
		}
	}
}
