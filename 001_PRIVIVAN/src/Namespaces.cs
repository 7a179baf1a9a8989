// Namespaces that files still import by their old or asset names; nothing in them is used.
namespace DSA.Controller { }
namespace DSA.Serialization { }
namespace Crafty.DSA.Locale { }
namespace UI { }
namespace TelriRix { }
namespace Common { }
namespace ExtensionMethods { }
namespace AiUtility { }
