// Namespaces the files import but take no type from: one placeholder type each so the imports resolve.
namespace GameCommon { static class GameCommonNamespace { } }
namespace GameCommon.Utils { static class GameCommonUtilsNamespace { } }
namespace GameCommon.CharacterControl { static class CharacterControlNamespace { } }
namespace GameCommon.DecorativeObject { static class DecorativeObjectNamespace { } }
namespace GameEntities.CharacterControl { static class CharacterControlNamespace { } }
namespace ProjectCommon { static class ProjectCommonNamespace { } }
namespace GridPathFinding { static class GridPathFindingNamespace { } }
