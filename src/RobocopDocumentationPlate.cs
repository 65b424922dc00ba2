/*
 * Builds a horizontal strip of boss plates, one for each story mission, and scrolls it to the
 * right as a looping carousel. Awake clones a template child plate for each mission and fills in
 * the name, completion label and icon material. It lays the plates out leftward from x 0 and
 * tracks the next free position in _xShift. While PlayAnimations(true) is in effect, Update slides
 * every plate right and fades icons by their distance from 0. It starts the typing text on the
 * plate that first passes alpha 0.8. When the first plate passes x 2000, it is placed at _xShift
 * and rotated to the end of both lists.
 */
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;
using UnityEngine;

public class RobocopDocumentationPlate : NUIElement
{
    public Color massColor;
    public Color defeatedColor;
    public float speedDocumentMoving = 3;
    public float plateScaleCoeff = 2.7f;
    public float plateXOffset = 20;
    public float bossIconScale = 500;

    public float minAlpha = 0.1f;
    public float maxAlpha = 1;
    public float startAlphaPosition = -2000;

    /// <summary>
    /// Parallel to _bossPlates: index i in both lists refers to the same plate, so every reorder
    /// must touch both lists alike.
    /// </summary>
    private List<Material> _bossIconsMaterials;
    private List<Transform> _bossPlates;

    private bool _showAndUpdate = false;
    /// <summary>
    /// X position for the next plate appended on the far left. Each placement lowers it by that
    /// plate's width plus plateXOffset.
    /// </summary>
    private float _xShift = 0;

    private UIAnimationList _anims = new UIAnimationList(16);
    /// <summary>
    /// The plate whose text last started animating, so the animation is not restarted every frame
    /// while its alpha stays above 0.8.
    /// </summary>
    private Transform _currPlate;

    private void Awake()
    {
        _bossIconsMaterials = new List<Material>();
        _bossPlates = new List<Transform>();

        //We create BossPlate in prefab and clone them here
        Transform plate = transform.FindChild("BossPlate");
        // If there is no template or full mode is off, both lists stay empty.
        if (plate != null && HomeRobocopView.enabledFullRobocop)
        {
            //Retrieving all missions that are StoryMissiom
            MissionData[] missions = Singleton.data.missions.Values.Where(m => m.IsStory()).ToArray();
            if (missions != null)
            {
                //Creating texture for material, to create alpha(without it there is only simple gradient which is not represant alpha)
                Texture2D distortionTex = new Texture2D(1, 128, TextureFormat.RGBA32, false);
                // Brightness is |64-i|/64, so i=0 gives 1, i=64 gives 0 and i=127 gives about
                // 0.98: bright at both ends and dark in the middle.
                for (int i = 0; i < 128; i++)
                {
                    distortionTex.SetPixel(0, i, Color.white * Mathf.Abs((64 - i)/64.0f));
                }
                distortionTex.Apply();
                _xShift = 0;
                for (int i = 0; i < missions.Length; i++)
                {
                    Transform newPlate = null;
                    // The first mission reuses the template itself, and every later one gets a
                    // clone.
                    if (i != 0)
                    {
                        newPlate = Instantiate(plate) as Transform;
                    }
                    else
                    {
                        newPlate = plate;
                    }
                    Util.SetParentAndReset(newPlate, transform);
                    newPlate.localScale = Vector3.one * plateScaleCoeff;
                    Transform icon = newPlate.FindChild("Icon");
                    UILabel bossNameLabel = Util.FindComponent<UILabel>(newPlate, "BossName");
                    UILabel neutralizedLabel = Util.FindComponent<UILabel>(newPlate, "Neutralized");

                    UIUtil.SetMaterial(bossNameLabel, Singleton.nui.effectsManager.fontDistortion);
                    UIUtil.SetMaterial(neutralizedLabel, Singleton.nui.effectsManager.fontDistortion);

                    BossData boss = Singleton.data.bosses[missions[i].storyBoss];

                    bossNameLabel.text = Strings.GetString(boss.name);
                    bool isBossDestroyed = Singleton.playerInfo.missions.IsMissionCompleted(missions[i].id);
                    neutralizedLabel.text = isBossDestroyed ? Strings.GetString("NEUTRALIZED") : string.Empty;
                    // Only the first plate shows its text at start; the others stay transparent
                    // until PlayTextAnimationsForPlate colours them.
                    neutralizedLabel.color = (i != 0) ? new Color(0, 0, 0, 0) : Color.red;

                    icon.renderer.material.SetTexture("_MainTex", Resources.Load("Bosses/" + boss.image) as Texture2D);
                    // Wide images use the full 0 to 1 range, while narrow ones use 0.17 to 0.83, a
                    // width of 0.66 that later layout reads back.
                    icon.renderer.material.SetVector("_Vector", new Vector4(boss.isWide ? 0.0f : 0.17f, 0, boss.isWide ? 1.0f : 0.83f, 1));

                    icon.renderer.material.SetTexture("_DistortionTex", distortionTex);
                    icon.renderer.material.SetFloat("_Alpha", i != 0 ? minAlpha : maxAlpha);

                    // Changing sprite color
                    icon.renderer.material.SetColor("_MassColor", isBossDestroyed ? defeatedColor : massColor);

                    bossNameLabel.color = i != 0 ? new Color(0, 0, 0, 0) : (isBossDestroyed ? defeatedColor : massColor);

                    icon.localScale = new Vector3(bossIconScale, bossIconScale);

                    // Example with the defaults 500, 2.7 and 20: a wide plate is 1350 wide and is
                    // nudged left by 1350*0.34/2 = 229.5.
                    Util.SetLocalX(newPlate, _xShift - bossIconScale * plateScaleCoeff * (boss.isWide ? 0.34f : 0) / 2.0f);
                    // The step is 20+1350 = 1370 for a wide plate, or 20+891 = 911 for a narrow
                    // one.
                    _xShift -= plateXOffset + bossIconScale * plateScaleCoeff * (boss.isWide ? 1.0f : 0.66f);

                    _bossPlates.Add(newPlate);
                    _bossIconsMaterials.Add(icon.renderer.material);
                }
            }
        }
        _showAndUpdate = false;
    }

    // Update is called once per frame
    void Update ()
    {
        if (_showAndUpdate)
        {
            //Moving transforms by X to right with some speed
            Vector3 newShift = Vector3.right*Time.deltaTime*speedDocumentMoving;
            for (int i = 0; i < _bossPlates.Count; i++)
            {
                _bossPlates[i].localPosition += newShift;

                // Plates fade only while x lies between startAlphaPosition and 0.
                if (_bossPlates[i].localPosition.x > startAlphaPosition)
                {
                    if (_bossPlates[i].localPosition.x < 0)
                    {
                        //Calculating alpha  and setting it to plate icon
                        float alpha = Mathf.Lerp(maxAlpha, minAlpha, Mathf.Abs(_bossPlates[i].localPosition.x / startAlphaPosition));
                        _bossIconsMaterials[i].SetFloat("_Alpha", alpha);

                        if (alpha > 0.8f)
                        {
                            if (_currPlate != _bossPlates[i])
                            {
                                _currPlate = _bossPlates[i];
                                PlayTextAnimationsForPlate(_currPlate);
                            }
                        }
                    }
                }
            }

            // Keeps _xShift moving with the strip, so a recycled plate lands just left of the
            // current last plate.
            _xShift += newShift.x;

            //if first plate is out of border, move it to the end
            if (_bossPlates.First().localPosition.x > 2000)
            {
                MoveFirstPlateToEnd();
            }
        }
    }

    private void MoveFirstPlateToEnd()
    {
        Material mat = _bossIconsMaterials.First();

        //Set alpha for moving plate material
        mat.SetFloat("_Alpha", minAlpha);

        // Recovers the plate's width from the stored _Vector: z-x is 1 for a wide plate and 0.66
        // for a narrow one, matching the layout in Awake.
        Vector4 vector = mat.GetVector("_Vector");
        //setting position
        Util.SetLocalX(_bossPlates.First(), _xShift - bossIconScale*plateScaleCoeff*(Mathf.Approximately(vector.z - vector.x, 1) ? 0.34f : 0)/2.0f);

        _xShift -= plateXOffset + bossIconScale * plateScaleCoeff * ( vector.z - vector.x);
        
        //swaping first element with last
        Transform currPlate = _bossPlates.First();
        // Rotates the plate and its material together so the lists stay index-aligned.
        _bossPlates.Remove(currPlate);
        _bossPlates.Add(currPlate);

        _bossIconsMaterials.Remove(mat);
        _bossIconsMaterials.Add(mat);

        //Hiding all text elements, because they will be shown for current plate
        UILabel[] texts = currPlate.GetComponentsInChildren<UILabel>();
        if (texts != null)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].color = new Color(0, 0, 0, 0);
            }
        }
    }

    public void PlayAnimations(bool show)
    {
        // Only starts or pauses the scrolling; plate positions and alphas are kept.
        _showAndUpdate = show;
    }

    private void PlayTextAnimationsForPlate(Transform plate)
    {
        // Stops the previous plate's typing animations before starting new ones.
        _anims.StopAndClear();
        //Retrieving ui component
        UILabel text1 = Util.FindComponent<UILabel>(plate, "BossName");
        UILabel text2 = Util.FindComponent<UILabel>(plate, "Neutralized");

        // A non-empty Neutralized text marks a completed mission, so the name takes defeatedColor.
        text1.color = text2.text != string.Empty ? defeatedColor : massColor;
        text2.color = Color.red;

        //Adding animation for ui elements
        _anims.Add(text1.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.0f, 0.5f, Interpolators.EasingType.Linear));
        // New typing components are added on every call. The second label starts 0.2 after the
        // first.
        _anims.Add(text2.gameObject.AddComponent<UIAnimationTypingText>().Setup(0.2f, 0.5f, Interpolators.EasingType.Linear));
        _anims.Play();
    }
}
