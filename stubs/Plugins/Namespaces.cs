// Namespaces of plug-ins that scripts import (using) without using anything from them; a namespace reaches other assemblies only through a type in it.
namespace HutongGames.PlayMaker { class Namespace { } }
namespace Ez.Pooling { class Namespace { } }
namespace KGF { class Namespace { } }
namespace KGFMapTile { class Namespace { } }
