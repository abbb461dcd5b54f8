/*
 * Holds game-wide settings as fields that the entity system saves and loads under the keys named
 * in their FieldSerialize attributes, each exposed through a public property for the editor. The
 * values cover bullet collision rules, input bindings, health bar placement and size, the factions
 * whose health bars are shown, free-camera limits and sensitivities, and the cap on selected
 * objects. The Settings entity hands out its instance through its Type property, so every reader
 * of these values goes through that one shared type object.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.Utils;

namespace GameEntities
{
    public class SettingsType : EntityType
    {
        /// <summary>
        /// Each FieldSerialize string is the key under which the value is written and read, so
        /// renaming a key leaves values stored under the old key unread, even when the C# field
        /// name stays the same.
        /// </summary>
        [FieldSerialize("dictionary")]
        string dictionary;

        /// <summary>
        /// Both bullet keys start with an underscore while most other keys do not, so a new key
        /// should copy the exact string rather than derive it from the field name.
        /// </summary>
        [FieldSerialize( "_gameplay_Bullet_Collision_OnlyWithTarget" )]
        bool gameplay_Bullet_Collision_OnlyWithTarget;

        [FieldSerialize( "_gameplay_Bullet_Collision_IgnoreOwnFaction" )]
        bool gameplay_Bullet_Collision_IgnoreOwnFaction;

        /// <summary>
        /// This is a reference to another entity type and stays null until it is assigned or
        /// loaded, so readers of InputBindings must allow for null.
        /// </summary>
        [FieldSerialize( "_inputBindings" )]
        InputBindingsType inputBindings;

        [FieldSerialize( "appearance_HealthBar_Position_Height" )]
        float appearance_HealthBar_Position_Height;

        [FieldSerialize( "appearance_HealthBar_Size_Width" )]
        float appearance_HealthBar_Size_Width;

        [FieldSerialize( "appearance_HealthBar_Size_Height" )]
        float appearance_HealthBar_Size_Height;

        /// <summary>
        /// The list is created once and marked readonly, and its property has only a getter, so the
        /// editor and loader change its contents in place; references to this list held elsewhere
        /// keep seeing every change.
        /// </summary>
        [FieldSerialize( "appearance_HealthBar_ShowForFactions" )]
        readonly List<CollectionEditorType.EntityTypeCollectionItem<FactionType>> appearance_HealthBar_ShowForFactions = new List<CollectionEditorType.EntityTypeCollectionItem<FactionType>>();

        /// <summary>
        /// Range and Vec2 fields are value types, so an unloaded field holds zero for both of its
        /// parts, not the range or vector shown in the DefaultValue attributes.
        /// </summary>
        [FieldSerialize( "camera_Free_AngleRange" )]
        Range camera_Free_AngleRange;

        [FieldSerialize( "camera_Free_DistanceRange" )]
        Range camera_Free_DistanceRange;

        [FieldSerialize( "camera_Free_CenterOffsetRange" )]
        Range camera_Free_CenterOffsetRange;

        [FieldSerialize( "camera_Free_ScrollSensitivity_KeyPress" )]
        Vec2 camera_Free_ScrollSensitivity_KeyPress;

        [FieldSerialize( "camera_Free_RotateSensitivity_MouseMove" )]
        Vec2 camera_Free_RotateSensitivity_MouseMove;

        [FieldSerialize( "camera_Free_ScrollSensitivity_Border" )]
        Vec2 camera_Free_ScrollSensitivity_Border;

        [FieldSerialize( "camera_Free_ZoomSensitivity" )]
        float camera_Free_ZoomSensitivity;

        [FieldSerialize( "camera_Border" )]
        float camera_Border;

        [FieldSerialize( "appearance_MaxSelectableObjects" )]
        int appearance_MaxSelectableObjects;

        /// <summary>
        /// Fields start at CLR defaults (false, zero, null; the faction list empty), not at the
        /// DefaultValue attributes below, which only guide the editor's display and saving.
        /// </summary>
        public SettingsType()
        {
        }

        /// <summary>
        /// The dictionary path is picked through a file browser whose filter comes from this
        /// extension list.
        /// </summary>
        [FileBrowsingEditor.Extension(new string[] { "txt", "" })]
        [Editor(typeof(FileBrowsingEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Dictionary
        {
            get { return dictionary; }
            set { dictionary = value; }
        }

        #region SettingParameters
        [DefaultValue( true )]
        public bool Gameplay_Bullet_Collision_OnlyWithTarget
        {
            get { return gameplay_Bullet_Collision_OnlyWithTarget; }
            set { gameplay_Bullet_Collision_OnlyWithTarget = value; }
        }

        [DefaultValue( true )]
        public bool Gameplay_Bullet_Collision_IgnoreOwnFaction
        {
            get { return gameplay_Bullet_Collision_IgnoreOwnFaction; }
            set { gameplay_Bullet_Collision_IgnoreOwnFaction = value; }
        }

        public InputBindingsType InputBindings
        {
            get { return inputBindings; }
            set { inputBindings = value; }
        }
        #endregion SettingParameters

        #region HealthBar
        [DefaultValue( 0.11f )]
        public float Appearance_HealthBar_Position_Height
        {
            get { return appearance_HealthBar_Position_Height; }
            set { appearance_HealthBar_Position_Height = value; }
        }

        [DefaultValue( 1.2f )]
        public float Appearance_HealthBar_Size_Width
        {
            get { return appearance_HealthBar_Size_Width; }
            set { appearance_HealthBar_Size_Width = value; }
        }

        [DefaultValue( 0.2f )]
        public float Appearance_HealthBar_Size_Height
        {
            get { return appearance_HealthBar_Size_Height; }
            set { appearance_HealthBar_Size_Height = value; }
        }

        /// <summary>
        /// CollectionTypeConverter controls how the property grid shows this list, while each item
        /// refers to a FactionType.
        /// </summary>
        [TypeConverter( typeof( CollectionTypeConverter ) )]
        public List<CollectionEditorType.EntityTypeCollectionItem<FactionType>> Appearance_HealthBar_ShowForFactions
        {
            get { return appearance_HealthBar_ShowForFactions; }
        }
        #endregion HealthBar

        #region Camera Movement Constraints
        /// <summary>
        /// The default is written as a string that the editor converts to a Range, with the minimum
        /// first and the maximum second, so "-90 90" means -90 to 90.
        /// </summary>
        [DefaultValue( typeof( Range ), "-90 90" )]
        public Range Camera_Free_AngleRange
        {
            set { camera_Free_AngleRange = value; }
            get { return camera_Free_AngleRange; }
        }

        [DefaultValue( typeof( Range ), "-1000 1000" )]
        public Range Camera_Free_DistanceRange
        {
            set { camera_Free_DistanceRange = value; }
            get { return camera_Free_DistanceRange; }
        }

        /// <summary>
        /// Here both parts of the default string are 1000, so the minimum and the maximum of the
        /// range are the same value.
        /// </summary>
        [DefaultValue( typeof( Range ), "1000 1000" )]
        public Range Camera_Free_CenterOffsetRange
        {
            set { camera_Free_CenterOffsetRange = value; }
            get { return camera_Free_CenterOffsetRange; }
        }

        /// <summary>
        /// The two numbers fill the vector's first and second components in that order, so "-1.5
        /// -1.5" gives -1.5 on both axes.
        /// </summary>
        [DefaultValue( typeof( Vec2 ), "-1.5 -1.5" )]
        public Vec2 Camera_Free_ScrollSensitivity_KeyPress
        {
            set { camera_Free_ScrollSensitivity_KeyPress = value; }
            get { return camera_Free_ScrollSensitivity_KeyPress; }
        }

        [DefaultValue( typeof( Vec2 ), "-1.5 -1.5" )]
        public Vec2 Camera_Free_RotateSensitivity_MouseMove
        {
            set { camera_Free_RotateSensitivity_MouseMove = value; }
            get { return camera_Free_RotateSensitivity_MouseMove; }
        }

        [DefaultValue( typeof( Vec2 ), "-1.5 -1.5" )]
        public Vec2 Camera_Free_ScrollSensitivity_Border
        {
            set { camera_Free_ScrollSensitivity_Border = value; }
            get { return camera_Free_ScrollSensitivity_Border; }
        }

        [DefaultValue( -1.5f )]
        public float Camera_Free_ZoomSensitivity
        {
            set { camera_Free_ZoomSensitivity = value; }
            get { return camera_Free_ZoomSensitivity; }
        }

        [DefaultValue( 0.002f )]
        public float Camera_Border
        {
            set { camera_Border = value; }
            get { return camera_Border; }
        }
        #endregion Camera Movement Constraints

        #region MultiSelection
        /// <summary>
        /// The editor treats 10 as the unchanged value, so a stored value of 10 may not be written
        /// out, while the field itself still starts at 0.
        /// </summary>
        [DefaultValue( 10 )]
        public int Appearance_MaxSelectableObjects
        {
            get { return appearance_MaxSelectableObjects; }
            set { appearance_MaxSelectableObjects = value; }
        }
        #endregion
    }
}
