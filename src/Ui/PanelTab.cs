using NorseDemigods;
using UnityEngine;

namespace DemigodPanel.Ui
{
    /// <summary>
    /// One panel tab: built once, rebuilt for a new god and refreshed by
    /// the view.
    /// </summary>
    internal abstract class PanelTab
    {
        /// <summary>
        /// The tab's top object, which the view shows and hides.
        /// </summary>
        public GameObject Root;

        /// <summary>
        /// Called once to create the tab's UI under root.
        /// </summary>
        public abstract void Build(DemigodPanelView view, RectTransform root);

        /// <summary>
        /// Called when the god changes, to rebuild content for that god.
        /// </summary>
        public abstract void Rebuild(Demigod god);

        public abstract void Refresh();

        /// <summary>Driven by the view every frame the panel is open.</summary>
        public virtual void Tick()
        {
        }

        /// <summary>Called when the panel closes.</summary>
        public virtual void Hidden()
        {
        }
    }
}
