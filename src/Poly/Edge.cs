namespace Galbetro.Components.Poly
{
    using Components.Manager;
    using Managers;
    using Helpers.Enums;
    using UnityEngine;

    /// <summary>
    /// One side of the poly. An unlit edge lights when hit; a lit one degenerates the poly and,
    /// in the CriticalEdge death mode, turns critical. Edges come from ComponentManager's pool
    /// and go back to it on Deactivate.
    /// </summary>
    public class Edge : MonoBehaviour
    {
        public GameObject GlowObject;

        public Color UnlitColor;

        public Bullet HitBullet { get; private set; }

        public bool Lit { get; private set; }

        public bool Critical { get; private set; }

        public bool Killer { get; private set; }

        protected Renderer Renderer;

        protected Renderer GlowRenderer;

        protected void Awake()
        {
            this.Renderer = this.GetComponent<Renderer>();
            this.GlowRenderer = this.GlowObject.GetComponent<Renderer>();
        }

        public void Hit(Bullet bullet)
        {
            this.HitBullet = bullet;

            if (!this.Lit)
            {
                this.Lit = true;
                this.Critical = false;
                this.SetColor();

                EventManager.Global.Fire(EventType.EdgeHit, this);
            }
            else
            {
                EventManager.Global.Fire(EventType.EdgeDegenerate, this);

                // A second miss on this edge ends a CriticalEdge run.
                if (Polyhedron.Instance.CurrentSettings.Deathmode == Deathmode.CriticalEdge)
                {
                    this.SetCritical();
                }
            }
        }

        public void SetCritical()
        {
            this.Critical = true;
            this.SetColor();
        }

        public void SetKiller()
        {
            this.Killer = true;
            this.SetColor();
        }

        public void RemoveKiller()
        {
            this.Killer = false;
            this.SetColor();
        }

        /// <summary>
        /// Critical and killer edges show the scheme's degen colour, lit ones its highlight with
        /// the glow on.
        /// </summary>
        public void SetColor()
        {
            var scheme = ColorSchemeManager.Instance;

            this.Renderer.material.color = this.Critical || this.Killer ? scheme.CurrentDegenColor : this.Lit ? scheme.CurrentHighlightColor : this.UnlitColor;
            this.GlowRenderer.material.color = scheme.CurrentGlowColor;
            this.GlowObject.SetActive(this.Lit);
        }

        public void Reset()
        {
            this.HitBullet = null;
            this.Lit = false;
            this.Critical = false;
            this.Killer = false;
            this.SetColor();
        }

        public void Deactivate()
        {
            this.gameObject.SetActive(false);
        }
    }
}
