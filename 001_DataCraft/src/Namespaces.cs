// Namespaces of the DataCraft SDK that the app imports without using a type from them.
namespace Telrevia.DataCraft.Api.Models.Exceptions { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Api.Models.Responses { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Api.Models.Permissions { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Api.Models.Actions { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Api.Models.File { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Lib.Enums { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Lib.DataSources { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Models { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Responses { public static class NamespaceMarker { } }
namespace Telrevia.DataCraft.Utilities { public static class NamespaceMarker { } }
