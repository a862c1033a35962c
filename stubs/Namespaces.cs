// Stand-in for the Unity engine: placeholder namespaces.
namespace UnityEngine { }
namespace UnityEngine.UI { }
namespace UnityEngine.Events { }
namespace UnityEngine.EventSystems { }
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.Audio { }
namespace UnityEngine.U2D { }
namespace UnityEngine.Rendering { }
namespace UnityEngine.Rendering.Universal { }
namespace UnityEngine.Experimental.Rendering.Universal { }
namespace TMPro { }
namespace DigitalRuby.RainMaker { }
