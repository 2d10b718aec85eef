// Stand-in for Unity UI, UnityEvents, the EventSystem, TextMeshPro, Feel's MMF_Player and
// uLipSync's base class: the state the scripts set (texts, colours, textures, slider values)
// is kept for the host's screen; MMF_Player only says that its feedbacks played.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// The UI components only hold the values scripts set, and UnityEvent calls its listeners in
    /// the order they were added.
    /// </summary>
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        void OnEnable() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Slider : MonoBehaviour
    {
        float min, max = 1f, current;
        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }
        public float value { get => current; set => current = Mathf.Clamp(value, min, max); }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
        public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }
}

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : UnityEngine.MonoBehaviour
    {
        public void PlayFeedbacks() => UnityEngine.Debug.Log($"MMF_Player '{name}': feedbacks played");
    }
}

namespace uLipSync
{
    public class uLipSyncBlendShape : UnityEngine.MonoBehaviour { }
}
