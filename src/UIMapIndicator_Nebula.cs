/*
 * Sizes a nebula marker to the nebula's diameter on the map, with a slightly smaller click area.
 * It slows the marker's spin for larger nebulae and tints it with the nebula's particle colour.
 */
using UnityEngine;

public class UIMapIndicator_Nebula : UIMapIndicator
{
    #region Fields
    public UIWidget Indicator;
    public TweenRotation Rotator;
    #endregion

    #region Functions
    /*/ Public Interface /*/
    public override void SetSource(GameObject source)
    {
        base.SetSource(source);
        if(source != null)
        {
            NebulaComponent nebula = source.GetComponent<NebulaComponent>();
            if(nebula != null)
            {
                UIScreen_Map mapScreen = UIService.Instance.GetScreen<UIScreen_Map>();
                // The nebula's diameter in map units, from its share of the world width.
                float mapSize = ((nebula.Radius * 2) / GameWorldService.Instance.WorldWidth) * mapScreen.MapDisplayArea.width;
                Indicator.SetDimensions((int)mapSize, (int)mapSize);

                BoxCollider collider = GetComponent<BoxCollider>();
                if(collider != null)
                {
                    // The collider covers 85 percent of the drawn square.
                    collider.size = new Vector3(mapSize * 0.85f, mapSize * 0.85f, 0);
                }

                if(Rotator != null && (nebula.RadiusRange.Maximum - nebula.RadiusRange.Minimum) > 0)
                {
                    // The duration is multiplied by 1 plus the radius's position within its range.
                    // A radius at the minimum keeps the duration, and one at the maximum doubles
                    // it. The range check avoids dividing by zero.
                    Rotator.duration *= 1 + ((nebula.Radius - nebula.RadiusRange.Minimum) / (nebula.RadiusRange.Maximum - nebula.RadiusRange.Minimum));
                }
            }

            CameraTintComponent tint = source.GetComponent<CameraTintComponent>();
            if(tint != null)
            {
                // Copies only red, green and blue, and keeps the indicator's own alpha.
                Indicator.color = new Color(tint.ParticleColor.r, tint.ParticleColor.g, tint.ParticleColor.b, Indicator.color.a);
            }
        }
    }
    #endregion
}
