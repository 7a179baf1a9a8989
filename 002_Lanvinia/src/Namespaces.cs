// Namespaces that scripts name in a using without taking anything from them.
namespace DSA.Table { }
namespace DSA.Config { }
namespace DSA.General { }
namespace DSA.Library { }
namespace Extensions { }
namespace KGTools { }
namespace Telmevik { }
