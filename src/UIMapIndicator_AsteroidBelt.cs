/*
 * Draws an asteroid belt on the map by picking, from several prepared textures, the one whose
 * native width needs the least scaling to match the belt's size. Only that texture stays active,
 * scaled to fit, and its rotation tween is slowed in proportion.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMapIndicator_AsteroidBelt : UIMapIndicator
{
    #region Fields
    /// <summary>
    /// Prepared belt images, each with the display width at which it looks right at scale 1.
    /// </summary>
    public List<BeltTexture> BeltTextures;
    #endregion

    #region Functions
    /*/ Public Interface /*/
    public override void SetSource(GameObject source)
    {
        base.SetSource(source);

        if(source != null)
        {
            AsteroidBeltComponent asteroidBelt = source.GetComponent<AsteroidBeltComponent>();
            if(asteroidBelt != null)
            {
                UIScreen_Map mapScreen = UIService.Instance.GetScreen<UIScreen_Map>();
                // The belt radius in map units. A radius of 500 in a world 10000 wide on an 800
                // wide map gives 40.
                float mapSize = (asteroidBelt.BeltRadius / GameWorldService.Instance.WorldWidth) * mapScreen.MapDisplayArea.width;
                
                BeltTexture optimalTexture = null;
                // Starting from float.MaxValue means the first texture always wins the first
                // comparison.
                float optimalScale = float.MaxValue;
                for(int i = 0; i < BeltTextures.Count; i++)
                {
                    // The scale needed for this texture to span the belt's diameter. With mapSize
                    // 40 and textures 64 and 128 wide, the scales are 1.25 and 0.625, so the
                    // 64-wide texture is chosen because it is closer to 1.
                    float newScale = (mapSize * 2) / BeltTextures[i].DefaultDisplayWidth;
                    float newDiff = Mathf.Abs(newScale - 1);

                    if(newDiff < Mathf.Abs(optimalScale - 1))
                    {
                        // A texture that loses to a better one is switched off, so only the chosen
                        // texture ends up active.
                        if(optimalTexture != null)
                        {
                            optimalTexture.TextureObject.SetActive(false);
                        }

                        optimalScale = newScale;
                        optimalTexture = BeltTextures[i];
                        optimalTexture.TextureObject.SetActive(true);
                    }
                    else
                    {
                        BeltTextures[i].TextureObject.SetActive(false);
                    }
                }

                if(optimalTexture != null)
                {
                    optimalTexture.TextureObject.transform.localScale = new Vector3(optimalScale, optimalScale, 1);


                    TweenRotation tween = optimalTexture.TextureObject.GetComponent<TweenRotation>();
                    if(tween != null)
                    {
                        // The duration grows with the scale, so a texture drawn larger turns more
                        // slowly.
                        tween.duration *= optimalScale;
                    }
                }
            }
        }
    }
    #endregion

    #region Classes
    [System.Serializable]
    public class BeltTexture
    {
        #region Fields
        public GameObject TextureObject;
        public float DefaultDisplayWidth;
        #endregion
    }
    #endregion
}
