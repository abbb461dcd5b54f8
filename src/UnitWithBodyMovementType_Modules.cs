using System.Drawing.Design;
using Engine.Utils;
using Engine.MapSystem;
using Engine.EntitySystem;
using Engine.MathEx;

namespace GameEntities
{
}
