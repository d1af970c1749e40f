// Stand-ins for namespaces only named in usings: UniTask's, Unity's and the SDK's.
namespace Cysharp.Threading.Tasks { }
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.Serialization { }
namespace UnityEngine.UI { }
namespace UnityEditor.SceneManagement { }
namespace VRC.Udon { }
namespace VRC.SDKBase.Editor.Validation.Performance { }
