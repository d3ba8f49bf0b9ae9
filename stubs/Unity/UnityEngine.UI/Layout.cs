// Stand-in for Unity UI's auto layout (UnityEngine.UI): the layout groups and rebuilds are no-ops
// (positions are not computed here); ContentSizeFitter sizes its RectTransform to the preferred size
// of the object's layout element (a TMP text) when asked.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A component that reports a preferred size to the layout (TMP_Text does).</summary>
    public interface ILayoutElement
    {
        float preferredWidth { get; }
        float preferredHeight { get; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }

        /// <summary>With PreferredSize, sets the width to the preferred width of the object's layout element.</summary>
        public virtual void SetLayoutHorizontal() => Fit(0, horizontalFit);

        void Fit(int axis, FitMode mode)
        {
            if (mode != FitMode.PreferredSize || !(transform is RectTransform rt)) return;
            ILayoutElement element = GetComponents<ILayoutElement>().FirstOrDefault(e => !(e is Behaviour b) || b.enabled);
            if (element == null) return;
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, axis == 0 ? element.preferredWidth : element.preferredHeight);
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
