/*
 * Builds a car's visible model on this GameObject and later dresses it with the visual upgrades
 * from a recipe. On Awake it reads the sibling CarModelAttributes, instantiates each part prefab
 * under its parent transform (wheel parts once per wheel side), and tags every instance with a
 * CarPartCategory. It then scales the rims to the tyre size and resets the wheel rotations.
 * BuildVisualUpgrade resolves each visual upgrade category of a recipe to metadata, then either
 * assembles it (materials, textures, swapped rim or spoiler prefabs) or disassembles it back to
 * defaults, and finishes with light probes, the headlight shader, low-end stripping and texture
 * compositing. Parts are always found again by scanning for CarPartCategory components, so every
 * instance this class creates must carry that tag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EB;

public class CarCreator : MonoBehaviour
{
    public enum DECAL_TYPE
    {
        BODY,
        HOOD
    };

    /// <summary>
    /// Loaded once in Awake. The texture is the starting value of the decal and vinyl slots, and it
    /// is written back into materials when those upgrades are removed.
    /// </summary>
    private const string ALPHA_TEXTURE_PATH = "Misc/alpha";

    /// <summary>
    /// Holds the texture delivered by a DECAL_BODY CarTexture load. Disassembling that category
    /// resets it to the alpha texture.
    /// </summary>
    public Texture2D DecalBodyTex { get; private set; }

    /// <summary>
    /// Holds the texture delivered by a DECAL_HOOD CarTexture load. Disassembling that category
    /// resets it to the alpha texture.
    /// </summary>
    public Texture2D DecalHoodTex { get; private set; }

    /// <summary>
    /// Holds the texture delivered by a VINYL load. Disassembling the vinyl resets it to the alpha
    /// texture.
    /// </summary>
    public Texture2D VinylTex { get; private set; }

    /// <summary>
    /// Awake does not initialise this one, so it stays null until a vinyl texture arrives.
    /// ChangeSpoilerMaterial only assigns it to a renderer when it is non-null.
    /// </summary>
    public Texture2D SpoilerTex { get; private set; }

    /// <summary>
    /// Fetched from this same GameObject in Awake. It supplies part prefabs, parent objects and the
    /// default visual upgrade string used as a fallback.
    /// </summary>
    private CarModelAttributes _carModelAttributes;

    private Texture2D _alphaTexture;

    /// <summary>
    /// Maps each upgrade category to the prefab path that AssembleVisualUpgrade last loaded for it.
    /// There is one entry per category, and it is overwritten on each assemble. Cleanup unloads the
    /// path stored here.
    /// </summary>
    private Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, string> _loadedPrefabs;

    private Texture2D _composite;

    public Texture2D Composite
    {
        get
        {
            return _composite;
        }
        // Assigning a different texture destroys the one held before, so this property owns
        // whatever it holds. Assigning the same instance again does nothing, which keeps the kept
        // texture alive. Assigning null destroys the current texture; OnDestroy relies on this.
        set
        {
            if (value != _composite)
            {
                if (_composite != null)
                {
                    EB.Debug.Log("Destroying old composite texture");
                    Destroy(_composite);
                }
                _composite = value;
            }
        }
    }

    /// <summary>
    /// Each part instance created by AssemblePart is appended here.
    /// </summary>
    private List<GameObject> _addedParts = new List<GameObject>();
    
    /// <summary>
    /// Unloads the prefab path recorded for the category. A category that was never assembled has
    /// no entry and is ignored.
    /// </summary>
    public void Cleanup(CarDB.VISUAL_UPGRADE_CATEGORY cat)
    {
        if (_loadedPrefabs.ContainsKey(cat))
        {
            Assets.Unload(_loadedPrefabs[cat]);
        }
    }

    /// <summary>
    /// Order matters here. The alpha texture and the attributes component must be ready before
    /// AssembleCar, which returns early when no CarModelAttributes sits on this GameObject. The
    /// dictionary must exist before any AssembleVisualUpgrade call writes to it.
    /// </summary>
    void Awake()
    {
        _alphaTexture = (Texture2D)Assets.Load(ALPHA_TEXTURE_PATH);
        _carModelAttributes = gameObject.GetComponent<CarModelAttributes>();
        _loadedPrefabs = new Dictionary<CarDB.VISUAL_UPGRADE_CATEGORY, string>();

        // Seeding the slots means these properties are non-null from the start, even before any
        // upgrade texture loads.
        DecalBodyTex = _alphaTexture;
        DecalHoodTex = _alphaTexture;
        VinylTex = _alphaTexture;
        AssembleCar();
    }

    void OnDestroy()
    {
        // Routing null through the property destroys the composite texture this component owns
        // when the component goes away.
        Composite = null;
    }

    /// <summary>
    /// Paints spoilers with the given material, normally the body material, in two places. The
    /// first is the first separately instantiated SPOILER part: every slot whose name starts with
    /// "carpaint_" is replaced. The second is the OEM spoiler meshes that are direct children of
    /// the first BODY part. SpoilerTex becomes the main texture when set. bodyParts must contain at
    /// least one element.
    /// </summary>
    private void ChangeSpoilerMaterial(GameObject carObj, List<GameObject> bodyParts, Material material)
    {
        List<GameObject> spoilerParts = GetBodyPartObjects(CarDB.PART_CATEGORY.SPOILER, carObj);
        if (spoilerParts != null && spoilerParts.Count > 0)
        {
            MeshRenderer spoilerMeshRenderer = spoilerParts[0].GetComponent<MeshRenderer>();
            // sharedMaterials hands back a copy of the slot array, so the replacements below only
            // take effect when the array is assigned back to the renderer.
            Material[] materials = spoilerMeshRenderer.sharedMaterials;
            bool foundMaterial = false;

            for (int x = 0; x < materials.Length; x++)
            {
                if (materials[x].name.StartsWith("carpaint_"))
                {
                    materials[x] = material;
                    foundMaterial = true;
                }
            }

            if (foundMaterial)
            {
                // Reading material afterwards returns a per-renderer instance of element 0.
                // SpoilerTex therefore goes on the first slot, whatever that slot is named.
                spoilerMeshRenderer.materials = materials;
                if (SpoilerTex != null)
                {
                    spoilerMeshRenderer.material.mainTexture = SpoilerTex;
                }
            }
        }

        // Children whose names contain "_spoiler_base" are the mount that ToggleOEMSpoiler shows
        // or hides. They are left unpainted.
        foreach (Transform child in bodyParts[0].transform)
        {
            if (child.name.Contains("_spoiler_") && ! child.name.Contains("_spoiler_base"))
            {
                Material[] oemSpoilerPartMaterials = child.gameObject.GetComponent<MeshRenderer>().materials;
                foreach (Material oemSpoilerPartMaterial in oemSpoilerPartMaterials)
                {
                    if (oemSpoilerPartMaterial.name.StartsWith("carpaint_"))
                    {
                        // Assigning material replaces element 0 of this child's materials with the
                        // body material. The loop tests every slot, but the write always targets
                        // the first one.
                        child.gameObject.GetComponent<MeshRenderer>().material = material;
                        if (SpoilerTex != null)
                        {
                            child.gameObject.GetComponent<MeshRenderer>().material.mainTexture = SpoilerTex;
                        }    
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses this component's own GameObject as the car to dress.
    /// </summary>
    public Coroutine BuildVisualUpgrade(CarDB.Recipe recipe, CarDB.ENVIRONMENT_TYPE envType, bool isAI = false)
    {
        return BuildVisualUpgrade(recipe, gameObject, envType, isAI);
    }

    // We are currently caching off composite texture and embedding in car. this assumes only one car and also
    // that we need to cache it off.
    public Coroutine BuildVisualUpgrade(CarDB.Recipe recipe, GameObject carObj, CarDB.ENVIRONMENT_TYPE envType, bool isAI = false, bool waitOneFrame = false)
    {
        // Casting j back to the enum assumes the category values run contiguously from 0.
        // WINDOW_TINT and NEXUS_DECAL are skipped, so they are neither assembled nor disassembled
        // here.
        int countVisualUpgradeCategory = System.Enum.GetValues(typeof(CarDB.VISUAL_UPGRADE_CATEGORY)).Length;
        for (int j = 0; j < countVisualUpgradeCategory; j++)
        {
            if (j != (int)CarDB.VISUAL_UPGRADE_CATEGORY.WINDOW_TINT && j != (int)CarDB.VISUAL_UPGRADE_CATEGORY.NEXUS_DECAL)
            {
                BuildVisualUpgrade((CarDB.VISUAL_UPGRADE_CATEGORY)j, recipe, carObj, envType);
            }
        }

        // These steps run only after every category is built. Stripping then works on the final
        // part set, and compositing sees every material and texture that was assigned
        // synchronously. The coroutine returned by compositing lets callers wait for it to finish.
        LightProbeAnchor.Instance.AssignLightProbes(carObj, envType);
        ReplaceHeadlight(carObj);
        StripCar(carObj);
        return TextureCompositeManager.Instance.CompositeTextures(carObj, isAI, waitOneFrame);
    }

    /// <summary>
    /// Finds the object named exactly "Headlight" and swaps its shader. Reading renderer.material
    /// gives this renderer its own material instance, so the shader change does not touch other
    /// renderers that share the asset. A missing object, renderer or material leaves the car
    /// unchanged.
    /// </summary>
    private void ReplaceHeadlight(GameObject carObj)
    {
        // Manual matching: the headlight in the existing models is named differently than you would expect
        GameObject headlight = EB.Util.GetObjectExactMatch(carObj, "Headlight");
        if (headlight && headlight.renderer && headlight.renderer.material)
        {
            headlight.renderer.material.shader = Shader.Find("EBG/CarPaint/EBG_CarPaint_GroundLight");
        }
    }

    private void StripCar(GameObject carObj)
    {
        // On devices reported as slow, this removes the renderers from the lens flare (except in
        // the CITY environment), the licence plate, the brakes and the headlight. ReplaceHeadlight
        // has already run, so on these devices its shader change is followed by removing that
        // renderer. FixupEditorMaterials runs on every device.
        if (RenderQualitySettings.IsSlowDevice())
        {
            if (RenderQualitySettings.Instance.CurrentEnvironment() != RenderQualitySettings.EBG_ENV.CITY)
            {
                StripRenderer(EB.Util.GetObjectExactMatch(carObj, "Lensflare"));
            }
            StripRenderer(EB.Util.GetObjectExactMatch(carObj, "LicensePlate"));
            StripRenderer(EB.Util.GetObjectExactMatch(carObj, "Brakes"));
            StripRenderer(EB.Util.GetObjectExactMatch(carObj, "Headlight"));
        }

        EB.Assets.FixupEditorMaterials(carObj);
    }

    /// <summary>
    /// Destroys the object's renderer and every renderer beneath it. Destroy is deferred to the end
    /// of the frame, and the GameObjects and their other components stay in place. A missing object
    /// (null) is ignored.
    /// </summary>
    private void StripRenderer(GameObject obj)
    {
        if (obj)
        {
            Destroy(obj.renderer);
            foreach (Renderer r in obj.GetComponentsInChildren<Renderer>())
            {
                Destroy(r);
            }
        }
    }

    public void BuildVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory, CarDB.Recipe recipe,
                                    GameObject carObj, CarDB.ENVIRONMENT_TYPE envType)
    {
        // A hash of -1 means the recipe has no upgrade in this category, so any existing one is
        // taken off the car.
        int visualUpgradeHash = recipe.GetVisualUpgradeHash(visualUpgradeCategory);

        if (visualUpgradeHash == -1)
        {
            DisassembleVisualUpgrade(visualUpgradeCategory, carObj);
            return;
        }

        CarDB.VisualUpgradeMetaData vuMetaData = CarDB.GetVisualUpgradeMetaData(visualUpgradeHash);

        //for dealing with malformed visual upgrades, sometimes we get visual upgrade
        //hashes and their category mismatched; fall back to the car's default visual upgrade
        if (vuMetaData == null)
        {
            EB.Debug.LogWarning("vuMetaData could not be found for the visual upgrade category while assembling visual upgrade: " + visualUpgradeCategory.ToString() + " --- visualUpgradeHash: " + visualUpgradeHash);

            // For example, a RIM hash with no metadata falls back to the RIM entry of the model's
            // default upgrade string. If that string has no RIM entry either (-1), the category is
            // disassembled instead.
            int carMetaDataDefaultHash = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, visualUpgradeCategory);
            if (carMetaDataDefaultHash == -1)
            {
                DisassembleVisualUpgrade(visualUpgradeCategory, carObj);
                return;
            }
            vuMetaData = CarDB.GetVisualUpgradeMetaData(carMetaDataDefaultHash);
        }

        // The fallback lookup itself can still return null. In that case the category is left as
        // it is.
        if (vuMetaData != null)
        {
            AssembleVisualUpgrade(vuMetaData, carObj, envType, recipe);
        }
    }

    public void AssembleVisualUpgrade(CarDB.VisualUpgradeMetaData vuMetaData, GameObject carObj, CarDB.ENVIRONMENT_TYPE envType, CarDB.Recipe recipe)
    {
        // The loaded prefab is never instantiated. Its CarMaterial, CarTexture and CarVuPartPrefab
        // components only carry the materials, textures and part prefabs for this upgrade, and any
        // of them may be absent.
        GameObject visualUpgradeGameObject = Assets.Load<GameObject>(vuMetaData.visualUpgradePrefabPath);
        CarMaterial carMaterial = visualUpgradeGameObject.GetComponent<CarMaterial>();
        CarTexture carTexture = visualUpgradeGameObject.GetComponent<CarTexture>();
        CarVuPartPrefab carVuPartPrefab = visualUpgradeGameObject.GetComponent<CarVuPartPrefab>();
        List<GameObject> parts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, carObj);
        // This relies on the child order of the first BODY part: index 0 is the body, 1 the hood
        // and 2 the glass. A body with fewer children, or no BODY part at all, throws here.
        MeshRenderer bodyMeshRenderer = parts[0].transform.GetChild(0).gameObject.GetComponent<MeshRenderer>();
        MeshRenderer hoodMeshRenderer = parts[0].transform.GetChild(1).gameObject.GetComponent<MeshRenderer>();
        MeshRenderer glassRenderer = parts[0].transform.GetChild(2).gameObject.GetComponent<MeshRenderer>(); 

        // Rim lists are captured before any swap, so the RIM case below replaces exactly the
        // instances present when this method was called.
        List<GameObject> rimParts = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_FRONT, carObj);
        List<GameObject> rimPartsRear = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_REAR, carObj);
        List<GameObject> rimBlurParts = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_BLUR_FRONT, carObj);
        List<GameObject> rimBlurPartsRear = GetBodyPartObjects(CarDB.PART_CATEGORY.RIM_BLUR_REAR, carObj);

        // The path is recorded before the texture load starts, so Cleanup can unload it even while
        // that load is pending.
        _loadedPrefabs[vuMetaData.VisualUpgradeCategory] = vuMetaData.visualUpgradePrefabPath;

        if (carTexture != null)
        {
            // The callback may run after this method returns, and it uses the carObj, parts and
            // bodyMeshRenderer captured from this call. Decal textures are only stored in
            // properties, while vinyl and underglow textures are applied to renderers as soon as
            // they arrive.
            carTexture.Load(EB.SafeAction.Wrap<Texture2D>(this, delegate (Texture2D text)
            {
                switch (vuMetaData.VisualUpgradeCategory)
                {
                    case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY:
                        {
                            DecalBodyTex = text;
                            break;
                        }

                    case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD:
                        {
                            DecalHoodTex = text;
                            break;
                        }

                    // A vinyl also feeds SpoilerTex and repaints the spoilers with the body
                    // material, so the spoiler carries the same vinyl texture.
                    case CarDB.VISUAL_UPGRADE_CATEGORY.VINYL:
                        {
                            //ASSIGN VINYL TO SPOILER
                            VinylTex = text;
                            SpoilerTex = text;
                            ChangeSpoilerMaterial(carObj, parts, bodyMeshRenderer.material);
                            break;
                        }

                    case CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW:
                        {
                            List<GameObject> underGlowParts = GetBodyPartObjects(CarDB.PART_CATEGORY.UNDERGLOW, carObj);
                            for (int j = 0; j < underGlowParts.Count; j++)
                            {
                                MeshRenderer underGlowMeshRenderer = underGlowParts[j].gameObject.GetComponent<MeshRenderer>();
                                underGlowMeshRenderer.material.SetTexture("_MainTex", text);
                            }
                            break;
                        }

                        default:
                            break;
                }
            }));
        }

        // This switch runs right after the texture load is started, whether or not its callback
        // has fired yet.
        switch (vuMetaData.VisualUpgradeCategory)
        {
            case CarDB.VISUAL_UPGRADE_CATEGORY.BODY:
                {
                    //assign materials
                    switch (envType)
                    {
                        // CITY and AIRPORT share the city materials. An environment not listed
                        // leaves the body and hood materials untouched.
                        case CarDB.ENVIRONMENT_TYPE.CITY:
                        case CarDB.ENVIRONMENT_TYPE.AIRPORT:
                            {
                                bodyMeshRenderer.material = carMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.BODY_CITY)._defaultMaterial;
                                hoodMeshRenderer.material = carMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.HOOD_CITY)._defaultMaterial;
                                break;
                            }

                        case CarDB.ENVIRONMENT_TYPE.GARAGE:
                            {
                                bodyMeshRenderer.material = carMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.BODY_GARAGE)._defaultMaterial;
                                hoodMeshRenderer.material = carMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.HOOD_GARAGE)._defaultMaterial;
                                break;
                            }

                        case CarDB.ENVIRONMENT_TYPE.WAREHOUSE:
                            {
                                bodyMeshRenderer.material = carMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.BODY_WAREHOUSE)._defaultMaterial;
                                hoodMeshRenderer.material = carMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.HOOD_WAREHOUSE)._defaultMaterial;
                                break;
                            }

                        default:
                            break;
                    }

                    //MATERIAL CHANGE ONLY IF THE ENVIRONMENT IS CITY, AIRPORT OR WAREHOUSE
                    //BECAUSE ONLY SMART MATERIALS ARE AVAILABLE FOR GLASS AND CHROME
                    if (envType == CarDB.ENVIRONMENT_TYPE.CITY ||
                        envType == CarDB.ENVIRONMENT_TYPE.AIRPORT ||
                        envType == CarDB.ENVIRONMENT_TYPE.WAREHOUSE)
                    {
                        int matIdx = 0;
                        // mtrls is a working copy of the slot array. Replacements are collected in
                        // it and written back in one assignment after the loop.
                        Material[] mtrls = glassRenderer.sharedMaterials;

                        foreach (Material mat in glassRenderer.sharedMaterials)
                        {
                            if (mat == null || mat.name == null)
                                continue;

                            string matName = mat.name;

                            //GLASS CHANGE
                            if (matName.EndsWith("window"))
                            {
                                Material glassMaterial = null;

                                switch (envType)
                                {
                                    case CarDB.ENVIRONMENT_TYPE.CITY:
                                    case CarDB.ENVIRONMENT_TYPE.AIRPORT:

                                        glassMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/glass/" + matName + "_city");

                                        if (glassMaterial != null)
                                        {
                                            mtrls[matIdx] = glassMaterial;
                                        }
                                        else
                                        {
                                            // When no variant exists, the shader is changed on the
                                            // existing shared material rather than in mtrls. That
                                            // changes the material asset itself, for every
                                            // renderer that uses it.
                                            glassRenderer.sharedMaterials[matIdx].shader = Shader.Find("EBG/CarPaint/EBG_CarPaint_City_v15_glass");
                                        }
                                        break;

                                    case CarDB.ENVIRONMENT_TYPE.WAREHOUSE:

                                        glassMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/glass/" + matName + "_warehouse");

                                        if (glassMaterial)
                                        {
                                            mtrls[matIdx] = glassMaterial;
                                        }
                                        else
                                        {
                                            glassRenderer.sharedMaterials[matIdx].shader = Shader.Find("EBG/CarPaint/EBG_CarPaint_Warehouse_v15_glass");
                                        }
                                        break;
                                }
                            }
                            //CHROME CHANGE
                            else if (matName.EndsWith("chrome"))
                            {
                                Material chromeMaterial = null;

                                if (envType == CarDB.ENVIRONMENT_TYPE.CITY || envType == CarDB.ENVIRONMENT_TYPE.AIRPORT)
                                {
                                    chromeMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/chrome/chrome_city");
                                }
                                else if (envType == CarDB.ENVIRONMENT_TYPE.WAREHOUSE)
                                {
                                    chromeMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/chrome/chrome_warehouse");
                                }

                                if (chromeMaterial != null)
                                {
                                    mtrls[matIdx] = chromeMaterial;
                                }
                            }
                            //CARBON CHANGE
                            else if (matName.EndsWith("carbon"))
                            {
                                Material carbonMaterial = null;

                                if (envType == CarDB.ENVIRONMENT_TYPE.CITY || envType == CarDB.ENVIRONMENT_TYPE.AIRPORT)
                                {
                                    carbonMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/carbon/carbon_city");
                                }
                                else if (envType == CarDB.ENVIRONMENT_TYPE.WAREHOUSE)
                                {
                                    carbonMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/carbon/carbon_warehouse");
                                }

                                if (carbonMaterial != null)
                                {
                                    mtrls[matIdx] = carbonMaterial;
                                }
                            }

                            matIdx++;
                        }

                        // Writes the collected replacements back. Without this assignment the
                        // copied array would be discarded.
                        glassRenderer.sharedMaterials = mtrls;
                    } // END OF: if environment is smart

                }
                break;

            // Only the shader changes here. The underglow texture arrives through the CarTexture
            // callback above.
            case CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW:
                {
                    List<GameObject> underGlowParts = GetBodyPartObjects(CarDB.PART_CATEGORY.UNDERGLOW, carObj);
                    for (int j = 0; j < underGlowParts.Count; j++)
                    {
                        MeshRenderer underGlowMeshRenderer = underGlowParts[j].gameObject.GetComponent<MeshRenderer>();
                        underGlowMeshRenderer.material.shader = Shader.Find("EBG/CarPaint/Underglow");
                    }
                    break;
                }
            case CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER:
                {
                    List<GameObject> spoilerParts = GetBodyPartObjects(CarDB.PART_CATEGORY.SPOILER, carObj);
                    // For an OEM upgrade, the separate spoiler instances are removed and the
                    // spoiler meshes built into the body are shown, with their base hidden. For
                    // any other upgrade, the new prefab is instantiated first and then the
                    // previously found instances are destroyed. The new spoiler is not in
                    // spoilerParts, so it survives.
                    if (carVuPartPrefab._oem)
                    {
                        foreach (GameObject spoilerPart in spoilerParts)
                        {
                            // DestroyImmediate is needed because ChangeSpoilerMaterial searches
                            // SPOILER parts straight away. With the deferred Destroy, the old
                            // instance would still be found and painted instead of the new one.
                            GameObject.DestroyImmediate(spoilerPart);
                        }
                        ChangeSpoilerMaterial(carObj, parts, bodyMeshRenderer.material);
                        ToggleOEMSpoiler(true, false, carObj);
                    }
                    else
                    {
                        AssembleSpoiler(carVuPartPrefab._defaultGameObject, spoilerParts);
                        foreach (GameObject spoilerPart in spoilerParts)
                        {
                            GameObject.DestroyImmediate(spoilerPart);
                        }
                        ChangeSpoilerMaterial(carObj, parts, bodyMeshRenderer.material);
                        // Hides the body's OEM spoiler meshes and shows their base, so the added
                        // spoiler has its mount.
                        ToggleOEMSpoiler(false, true, carObj);
                    }
                    break;
                }

            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL:
                {
                    // The front rims always get this upgrade's material. The rear rims get it too,
                    // unless the branch below substitutes the model's default rear rim material.
                    AssembleRimMaterialVisualUpgrade(rimParts, rimBlurParts, carMaterial, envType);
                    int defaultRimHash = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, CarDB.VISUAL_UPGRADE_CATEGORY.RIM);
                    int defaultRimRearHash = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR);
                    int recipeRimHash = recipe.GetVisualUpgradeHash(CarDB.VISUAL_UPGRADE_CATEGORY.RIM);

                    // For example, if the default front rim hash is 10, the recipe's rim is also
                    // 10 and the model defines a rear rim (not -1), then the car keeps its stock
                    // rims, and the rear gets the default RIM_MATERIAL_REAR material instead of
                    // the chosen one.
                    bool rimsAreTheSame = (defaultRimHash == recipeRimHash);
                    bool rimsAreDifferent = (defaultRimRearHash != -1);
                    if (rimsAreTheSame && rimsAreDifferent)
                    {
                        int defaultRimMatHashRear = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, CarDB.VISUAL_UPGRADE_CATEGORY.RIM_MATERIAL_REAR);
                        vuMetaData = CarDB.GetVisualUpgradeMetaData(defaultRimMatHashRear);

                        visualUpgradeGameObject = Assets.Load<GameObject>(vuMetaData.visualUpgradePrefabPath);
                        carMaterial = visualUpgradeGameObject.GetComponent<CarMaterial>();
                    }
                    AssembleRimMaterialVisualUpgrade(rimPartsRear, rimBlurPartsRear, carMaterial, envType);
                    break;
                }
            case CarDB.VISUAL_UPGRADE_CATEGORY.RIM:
                {
                    // Front rims are swapped first and scaled using the size read from the new
                    // prefab's name. The rear rims are then handled the same way.
                    AssembleRimVisualUpgrade(rimParts, rimBlurParts, carVuPartPrefab);
                    AdjustFrontRimSize(carObj, GetWheelPartSize(carVuPartPrefab._defaultGameObject.name));
                    int defaultRimHash = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, CarDB.VISUAL_UPGRADE_CATEGORY.RIM);
                    int defaultRimRearHash = CarDB.GetVisualUpgradeHashFromString(_carModelAttributes._defaultVisualUpgrade, CarDB.VISUAL_UPGRADE_CATEGORY.RIM_REAR);

                    bool rimsAreTheSame = (defaultRimHash == vuMetaData.Hash);
                    bool rimsAreDifferent = (defaultRimRearHash != -1);
                    // When the chosen rim is the model's default front rim and the model defines
                    // its own rear rim, the rear wheels get that default rear rim rather than a
                    // copy of the front.
                    if (rimsAreTheSame && rimsAreDifferent)
                    {
                        vuMetaData = CarDB.GetVisualUpgradeMetaData(defaultRimRearHash);

                        visualUpgradeGameObject = Assets.Load<GameObject>(vuMetaData.visualUpgradePrefabPath);
                        carVuPartPrefab = visualUpgradeGameObject.GetComponent<CarVuPartPrefab>();
                    }
                    AssembleRimVisualUpgrade(rimPartsRear, rimBlurPartsRear, carVuPartPrefab);
                    AdjustRearRimSize(carObj, GetWheelPartSize(carVuPartPrefab._defaultGameObject.name));
                    break;
                }

            default:
                break;
        }
    }

    /// <summary>
    /// Replaces every rim and blur rim instance with a fresh copy of the upgrade prefab at the same
    /// local pose. If carVuPartPrefab is null, nothing changes. The old instances are removed with
    /// the deferred Destroy, so they stay in the hierarchy until the frame ends.
    /// </summary>
    private void AssembleRimVisualUpgrade(List<GameObject> rimParts, List<GameObject> rimBlurParts, CarVuPartPrefab carVuPartPrefab)
    {
        for (int j = 0; j < rimParts.Count; j++)
        {
            if (carVuPartPrefab != null)
            {
                AssembleRim(carVuPartPrefab._defaultGameObject, rimParts[j]);
                Destroy(rimParts[j]);
            }
        }

        for (int j = 0; j < rimBlurParts.Count; j++)
        {
            if (carVuPartPrefab != null)
            {
                AssembleRim(carVuPartPrefab._blurGameObject, rimBlurParts[j]);
                Destroy(rimBlurParts[j]);
            }
        }
    }

    /// <summary>
    /// Every MeshRenderer under each rim gets the upgrade's default rim material, and every
    /// renderer under each blur rim gets its blur material. In CITY, AIRPORT or WAREHOUSE, the
    /// material just assigned is then swapped for an environment variant of the same name.
    /// </summary>
    private void AssembleRimMaterialVisualUpgrade(List<GameObject> rimParts, List<GameObject> rimBlurParts, CarMaterial carMaterial, CarDB.ENVIRONMENT_TYPE envType)
    {
        //wheel
        foreach (GameObject rimPart in rimParts)
        {
            MeshRenderer[] otherRimParts = rimPart.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer rimMeshRenderer in otherRimParts)
            {
                rimMeshRenderer.material = carMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.RIM_MATERIAL)._defaultMaterial;

                //only alter the environment materials if it's in the gameplay, inventory etc.
                if (envType == CarDB.ENVIRONMENT_TYPE.CITY ||
                    envType == CarDB.ENVIRONMENT_TYPE.AIRPORT ||
                    envType == CarDB.ENVIRONMENT_TYPE.WAREHOUSE)
                {
                    // sharedMaterial is now the material assigned above, so the name tested is the
                    // CarMaterial's own material name.
                    if (rimMeshRenderer.sharedMaterial.name.Contains("rim"))
                    {
                        Material wheelMaterial = null;

                        switch (envType)
                        {
                            case CarDB.ENVIRONMENT_TYPE.CITY:
                            case CarDB.ENVIRONMENT_TYPE.AIRPORT:
                                wheelMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/rim/" + rimMeshRenderer.sharedMaterial.name + "_city");
                                if (wheelMaterial != null)
                                {
                                    rimMeshRenderer.sharedMaterial = wheelMaterial;
                                }
                                else
                                {
                                    // When no rim variant exists, the shader is changed on the
                                    // shared material asset itself.
                                    rimMeshRenderer.sharedMaterial.shader = Shader.Find("EBG/CarPaint/EBG_CarPaint_City_v15_WorldRot");
                                }
                                break;
                            case CarDB.ENVIRONMENT_TYPE.WAREHOUSE:
                                wheelMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/rim/" + rimMeshRenderer.sharedMaterial.name + "_warehouse");
                                if (wheelMaterial != null)
                                {
                                    rimMeshRenderer.sharedMaterial = wheelMaterial;
                                }
                                else
                                {
                                    rimMeshRenderer.sharedMaterial.shader = Shader.Find("EBG/CarPaint/EBG_CarPaint_Warehouse_v15_WorldRot");
                                }
                                break;
                        }
                    }
                }
            }
        }

        //blur
        foreach (GameObject rimBlurPart in rimBlurParts)
        {
            MeshRenderer[] otherRimBlurParts = rimBlurPart.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer rimBlurMeshRenderer in otherRimBlurParts)
            {
                rimBlurMeshRenderer.material = carMaterial.GetMaterial(CarMaterial.CAR_MATERIAL_TYPE.RIM_MATERIAL)._blurMaterial;

                if (envType == CarDB.ENVIRONMENT_TYPE.CITY ||
                    envType == CarDB.ENVIRONMENT_TYPE.AIRPORT ||
                    envType == CarDB.ENVIRONMENT_TYPE.WAREHOUSE)
                {
                    // Blur materials have no shader fallback. If no variant loads, the blur
                    // material keeps its current shader.
                    if (rimBlurMeshRenderer.sharedMaterial.name.Contains("blur"))
                    {
                        Material blurMaterial = null;
                        switch (envType)
                        {
                            case CarDB.ENVIRONMENT_TYPE.CITY:
                            case CarDB.ENVIRONMENT_TYPE.AIRPORT:
                                blurMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/rim/" + rimBlurMeshRenderer.sharedMaterial.name + "_city");
                                if (blurMaterial != null)
                                {
                                    rimBlurMeshRenderer.sharedMaterial = blurMaterial;
                                }
                                break;

                            case CarDB.ENVIRONMENT_TYPE.WAREHOUSE:
                                blurMaterial = EB.Assets.Load<Material>("Bundles/cars/env_swap/rim/" + rimBlurMeshRenderer.sharedMaterial.name + "_warehouse");
                                if (blurMaterial != null)
                                {
                                    rimBlurMeshRenderer.sharedMaterial = blurMaterial;
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the renderers of the first BODY part's children. The "_spoiler_base" test must come
    /// first, because those names also contain "_spoiler_" and would otherwise take the spoiler
    /// flag.
    /// </summary>
    private void ToggleOEMSpoiler(bool enableSpoiler, bool enableSpoilerBase, GameObject carObj)
    {
        List<GameObject> parts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, carObj);

        foreach (Transform child in parts[0].transform)
        {
            if (child.name.Contains("_spoiler_base"))
            {
                child.gameObject.GetComponent<MeshRenderer>().enabled = enableSpoilerBase;
            }
            else if (child.name.Contains("_spoiler_"))
            {
                child.gameObject.GetComponent<MeshRenderer>().enabled = enableSpoiler;
            }
        }
    }

    /// <summary>
    /// Instantiates the new rim under the old rim's parent, copies the old rim's local position,
    /// rotation and scale, and carries over its CarPartCategory. The old rim must have that
    /// component, or this throws.
    /// </summary>
    private void AssembleRim(GameObject newRimGameObject, GameObject oldRimGameObject)
    {
        CarDB.PART_CATEGORY rimCategory = oldRimGameObject.GetComponent<CarPartCategory>().Category;

        CarModelAttributes.CarModelAttribute carModelAttribute = _carModelAttributes.GetModelAttribute(rimCategory);

        GameObject newRim = (GameObject)GameObject.Instantiate(newRimGameObject);
        newRim.transform.parent = oldRimGameObject.transform.parent;
        newRim.transform.localPosition = oldRimGameObject.transform.localPosition;
        newRim.transform.localRotation = oldRimGameObject.transform.localRotation;
        newRim.transform.localScale = oldRimGameObject.transform.localScale;
        CarPartCategory component = newRim.AddComponent<CarPartCategory>();
        component.Category = rimCategory;

        // Blur rims are created with every renderer hidden, matching how AssembleWheel spawns
        // them.
        if (component.Category == CarDB.PART_CATEGORY.RIM_BLUR_FRONT || component.Category == CarDB.PART_CATEGORY.RIM_BLUR_REAR)
        {
            MeshRenderer[] meshRenderers = newRim.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.enabled = false;
            }
        }

        // The attribute's prefab is only replaced when it already had one. Later assembly from
        // these attributes then uses the new rim.
        if (carModelAttribute != null && carModelAttribute._assetPrefab != null)
        {
            carModelAttribute._assetPrefab = newRimGameObject;
        }
    }

    private void AssembleSpoiler(GameObject newSpoilerGameObject, List<GameObject> oldSpoilerPart)
    {
        // The pose is set in world space first, and then the spoiler is parented. Setting
        // transform.parent keeps the world pose, so the spoiler lines up with the attribute
        // parent. The model must define a SPOILER attribute, because its prefab is overwritten at
        // the end without a null check.
        GameObject parent = _carModelAttributes.GetAttributeParent(CarDB.PART_CATEGORY.SPOILER);
        GameObject newSpoiler = (GameObject)GameObject.Instantiate(newSpoilerGameObject);
        newSpoiler.transform.position = parent.transform.position;
        newSpoiler.transform.localScale = parent.transform.localScale;
        newSpoiler.transform.rotation = parent.transform.rotation;
        newSpoiler.transform.parent = parent.transform;
        CarPartCategory component = newSpoiler.AddComponent<CarPartCategory>();
        component.Category = CarDB.PART_CATEGORY.SPOILER;

        CarModelAttributes.CarModelAttribute carModelAttribute = _carModelAttributes.GetModelAttribute(component.Category);
        carModelAttribute._assetPrefab = newSpoilerGameObject;
    }

    // Assumes that the wheel rims have the size in their names and match the 22r, 24r, etc. pattern. This takes
    // the size attribute (rimSize) and adjusts all of the rims to match that size.
    private void AdjustFrontRimSize(GameObject carObj, string rimSize = "")
    {
        // An empty rimSize makes AdjustRimSize read the size from the name of the first rim
        // instance.
        AdjustRimSize(carObj, rimSize, CarDB.PART_CATEGORY.RIM_FRONT, CarDB.PART_CATEGORY.RIM_BLUR_FRONT, CarDB.PART_CATEGORY.TIRE_FRONT);
    }

    private void AdjustRearRimSize(GameObject carObj, string rimSize = "")
    {
        AdjustRimSize(carObj, rimSize, CarDB.PART_CATEGORY.RIM_REAR, CarDB.PART_CATEGORY.RIM_BLUR_REAR, CarDB.PART_CATEGORY.TIRE_REAR);
    }

    private void AdjustRimSize(GameObject carObj, string rimSize, CarDB.PART_CATEGORY rimCategory, CarDB.PART_CATEGORY rimBlurCategory, CarDB.PART_CATEGORY tireCategory)
    {
        // Nothing is scaled unless at least one rim, one blur rim and one tyre of the given axle
        // exist.
        List<GameObject> rims = GetBodyPartObjects(rimCategory, carObj);
        List<GameObject> rimBlurs = GetBodyPartObjects(rimBlurCategory, carObj);
        List<GameObject> tires = GetBodyPartObjects(tireCategory, carObj);

        if (tires.Count == 0 || rims.Count == 0 || rimBlurs.Count == 0)
        {
            return;
        }

        string tireSize = GetWheelPartSize(tires[0].name);

        if (rimSize.Equals(string.Empty))
        {
            rimSize = GetWheelPartSize(rims[0].name);
        }

        if (tireSize.Equals(string.Empty))
        {
            EB.Debug.LogError("Tire size couldn't be found in tire name: " + tires[0].name);
            return;
        }

        if (rimSize.Equals(string.Empty))
        {
            EB.Debug.LogError("Rim size couldn't be found in rim name: " + rims[0].name);
            return;
        }

        // For example, a tyre named "tire_24_a" and a rim size of "22" give 24 / 22 ≈ 1.09. Every
        // rim and blur rim then gets scale (1, 1.09, 1.09), leaving X at 1. Two characters that
        // are not digits make Convert.ToInt16 throw a FormatException.
        var ratio = (float)Convert.ToInt16(tireSize) / (float)Convert.ToInt16(rimSize);

        foreach (GameObject rim in rims)
        {
            rim.transform.localScale = new Vector3(1, ratio, ratio);
        }
        foreach (GameObject rimBlur in rimBlurs)
        {
            rimBlur.transform.localScale = new Vector3(1, ratio, ratio);
        }
    }

    /// <summary>
    /// Returns the two characters just before the last "_a" in the name, for example "18" from
    /// "rim_18_a". If "_a" is missing (-1) or starts before index 2, it returns an empty string,
    /// which callers treat as a failure.
    /// </summary>
    private string GetWheelPartSize(string rimGameObjectName)
    {
        int sizeEnd = rimGameObjectName.LastIndexOf("_a");
        if (sizeEnd < 2)
        {
            return string.Empty;
        }
        return rimGameObjectName.Substring(sizeEnd - 2, 2);
    }

    /// <summary>
    /// Zeroes the rotation of the right wheels and turns the left wheels 180 degrees about Y. The
    /// first child of every wheel is zeroed too. All four wheel objects and their first children
    /// must exist, or this throws.
    /// </summary>
    public void ResetWheelRotation(GameObject carObj)
    {
        EB.Util.GetObjectExactMatch(carObj, "Wheel_FR").transform.localEulerAngles = Vector3.zero;
        EB.Util.GetObjectExactMatch(carObj, "Wheel_RR").transform.localEulerAngles = Vector3.zero;

        EB.Util.GetObjectExactMatch(carObj, "Wheel_FR").transform.GetChild(0).localEulerAngles = Vector3.zero;
        EB.Util.GetObjectExactMatch(carObj, "Wheel_RR").transform.GetChild(0).localEulerAngles = Vector3.zero;

        EB.Util.GetObjectExactMatch(carObj, "Wheel_FL").transform.localEulerAngles = new Vector3(0, 180, 0);
        EB.Util.GetObjectExactMatch(carObj, "Wheel_RL").transform.localEulerAngles = new Vector3(0, 180, 0);

        EB.Util.GetObjectExactMatch(carObj, "Wheel_FL").transform.GetChild(0).localEulerAngles = Vector3.zero;
        EB.Util.GetObjectExactMatch(carObj, "Wheel_RL").transform.GetChild(0).localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// Takes an upgrade category off the car. The decal, vinyl and underglow slots are reset to the
    /// alpha texture. Spoiler instances are destroyed, and both the OEM spoiler and its base are
    /// hidden. Categories not listed, such as body or rims, are left unchanged.
    /// </summary>
    public void DisassembleVisualUpgrade(CarDB.VISUAL_UPGRADE_CATEGORY visualUpgradeCategory, GameObject carObj)
    {
        List<GameObject> parts = GetBodyPartObjects(CarDB.PART_CATEGORY.BODY, carObj);
        MeshRenderer bodyMeshRenderer = parts[0].transform.GetChild(0).gameObject.GetComponent<MeshRenderer>();
        MeshRenderer hoodMeshRenderer = parts[0].transform.GetChild(1).gameObject.GetComponent<MeshRenderer>();


        switch (visualUpgradeCategory)
        {
            case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_BODY:
                {
                    bodyMeshRenderer.material.SetTexture("_MainTex", _alphaTexture);
                    DecalBodyTex = _alphaTexture;
                    break;
                }
            case CarDB.VISUAL_UPGRADE_CATEGORY.DECAL_HOOD:
                {
                    hoodMeshRenderer.material.SetTexture("_MainTex", _alphaTexture);
                    DecalHoodTex = _alphaTexture;
                    break;
                }
            case CarDB.VISUAL_UPGRADE_CATEGORY.VINYL:
                {
                    VinylTex = _alphaTexture;
                    // The vinyl is cleared from the _DecalTex slot of both the body and the hood,
                    // whereas the body and hood decals reset _MainTex.
                    bodyMeshRenderer.material.SetTexture("_DecalTex", _alphaTexture);
                    hoodMeshRenderer.material.SetTexture("_DecalTex", _alphaTexture);
                    break;
                }
            case CarDB.VISUAL_UPGRADE_CATEGORY.UNDERGLOW:
                {
                    List<GameObject> underGlowParts = GetBodyPartObjects(CarDB.PART_CATEGORY.UNDERGLOW, carObj);
                    for (int j = 0; j < underGlowParts.Count; j++)
                    {
                        MeshRenderer underGlowMeshRenderer = underGlowParts[j].gameObject.GetComponent<MeshRenderer>();
                        underGlowMeshRenderer.material.SetTexture("_MainTex", _alphaTexture);
                    }
                    break;
                }
            case CarDB.VISUAL_UPGRADE_CATEGORY.SPOILER:
                {
                    List<GameObject> spoilerParts = GetBodyPartObjects(CarDB.PART_CATEGORY.SPOILER, carObj);
                    foreach (GameObject spoilerPart in spoilerParts)
                    {
                        // Unlike the spoiler swap in AssembleVisualUpgrade, this uses the deferred
                        // Destroy, so these instances remain searchable until the frame ends.
                        Destroy(spoilerPart);
                    }
                    ToggleOEMSpoiler(false, false, carObj);
                    break;
                }
        }
    }

    /// <summary>
    /// Appends matches to the caller's list without clearing it. Calling it twice for the same
    /// category adds each part twice.
    /// </summary>
    public static void GetBodyPartObjects(List<GameObject> foundParts, CarDB.PART_CATEGORY partCategory, GameObject carObj)
    {
        List<GameObject> parts = GetBodyPartObjects(partCategory, carObj);
        foreach (GameObject obj in parts)
        {
            foundParts.Add(obj);
        }
    }

    /// <summary>
    /// Scans carObj and its active descendants for CarPartCategory components, and returns the
    /// GameObjects whose category matches, in hierarchy order. A null carObj gives an empty list.
    /// </summary>
    public static List<GameObject> GetBodyPartObjects(CarDB.PART_CATEGORY partCategory, GameObject carObj)
    {
        List<GameObject> foundParts = new List<GameObject>();

        if (carObj != null)
        {
            CarPartCategory[] carPartCategoryComponents = carObj.GetComponentsInChildren<CarPartCategory>();
            foreach (CarPartCategory carPart in carPartCategoryComponents)
            {
                if (carPart.Category == partCategory)
                {
                    foundParts.Add(carPart.gameObject);
                }
            }
        }

        return foundParts;
    }

    private void AssembleCar()
    {
        // Without attributes there are no prefabs to place, so the car stays as authored.
        if (_carModelAttributes == null)
        {
            return;
        }
        // Enum.GetValues returns the categories sorted by value, so parts are placed in that
        // order.
        CarDB.PART_CATEGORY[] sortedPartListEnum = (CarDB.PART_CATEGORY[])System.Enum.GetValues (typeof (CarDB.PART_CATEGORY));

        foreach (CarDB.PART_CATEGORY partCategory in sortedPartListEnum)
        {
            CarModelAttributes.CarModelAttribute carModelAttribute = _carModelAttributes.GetModelAttribute(partCategory);

            // The non-wheel branches read _parentObj without a null check, so the model must
            // define an attribute for every non-wheel category.
            if (IsFrontWheelPart(partCategory) || IsRearWheelPart(partCategory))
            {
                AssembleWheel(carModelAttribute, partCategory);
            }
            else if (partCategory == CarDB.PART_CATEGORY.BRAKE_FRONT)
            {
                // Front brakes go under the children named "Brake_FL" and "Brake_FR" of the
                // attribute parent. The rear brakes below follow the same pattern.
                AssemblePart(carModelAttribute, carModelAttribute._parentObj.transform.FindChild("Brake_FL"), partCategory);
                AssemblePart(carModelAttribute, carModelAttribute._parentObj.transform.FindChild("Brake_FR"), partCategory);
            }
            else if (partCategory == CarDB.PART_CATEGORY.BRAKE_REAR)
            {
                AssemblePart(carModelAttribute, carModelAttribute._parentObj.transform.FindChild("Brake_RL"), partCategory);
                AssemblePart(carModelAttribute, carModelAttribute._parentObj.transform.FindChild("Brake_RR"), partCategory);
            }
            else
            {
                AssemblePart(carModelAttribute, carModelAttribute._parentObj.transform, partCategory);
            }
        }

        // Runs after all parts exist, because sizing finds rims and tyres by their CarPartCategory
        // tags. An empty size means each axle's size is read from its rim instance's name.
        AdjustFrontRimSize(gameObject);
        AdjustRearRimSize(gameObject);
        ResetWheelRotation(gameObject);
    }

    /// <summary>
    /// Places one instance per wheel side under the child "Wheel_&lt;side&gt;_a" of the attribute
    /// parent, for example "Wheel_FL_a". Rear categories only fill RL and RR, and only when the
    /// rear prefab exists. Front categories fill all four sides unless the matching rear category
    /// has its own prefab.
    /// </summary>
    private void AssembleWheel(CarModelAttributes.CarModelAttribute attribute, CarDB.PART_CATEGORY partCategory)
    {
        if (attribute == null)
        {
            return;
        }

        foreach (CarDB.BODY_PART_SIDE side in System.Enum.GetValues(typeof(CarDB.BODY_PART_SIDE)))
        {
            if (IsRearWheelPart(partCategory) && (side == CarDB.BODY_PART_SIDE.FR || side == CarDB.BODY_PART_SIDE.FL))
            {
                continue;
            }

            if (IsRearWheelPart(partCategory) && (!PartExist(partCategory) || attribute._assetPrefab == null) && (side == CarDB.BODY_PART_SIDE.RL || side == CarDB.BODY_PART_SIDE.RR))
            {
                continue;
            }

            if (IsFrontWheelPart(partCategory))
            {
                switch (partCategory)
                {
                    case CarDB.PART_CATEGORY.RIM_FRONT:
                        if (PartExist(CarDB.PART_CATEGORY.RIM_REAR) && (_carModelAttributes.GetModelAttribute(CarDB.PART_CATEGORY.RIM_REAR)._assetPrefab != null) && (side == CarDB.BODY_PART_SIDE.RL || side == CarDB.BODY_PART_SIDE.RR))
                        {
                            continue;
                        }
                        break;
                    case CarDB.PART_CATEGORY.RIM_BLUR_FRONT:
                        if (PartExist(CarDB.PART_CATEGORY.RIM_BLUR_REAR) && (_carModelAttributes.GetModelAttribute(CarDB.PART_CATEGORY.RIM_BLUR_REAR)._assetPrefab != null))
                        {
                            if (side == CarDB.BODY_PART_SIDE.RL || side == CarDB.BODY_PART_SIDE.RR)
                            {
                                continue;
                            }
                        }
                        break;
                    case CarDB.PART_CATEGORY.TIRE_FRONT:
                        if (PartExist(CarDB.PART_CATEGORY.TIRE_REAR) && (_carModelAttributes.GetModelAttribute(CarDB.PART_CATEGORY.TIRE_REAR)._assetPrefab != null))
                        {
                            if (side == CarDB.BODY_PART_SIDE.RL || side == CarDB.BODY_PART_SIDE.RR)
                            {
                                continue;
                            }
                        }
                        break;
                }
            }

            CarDB.PART_CATEGORY wheelPartCategory = partCategory;
            //ACCOUNT FOR FRONT REAR DIFFERENT WHEELS
            if (IsFrontWheelPart(partCategory) && (side == CarDB.BODY_PART_SIDE.RL || side == CarDB.BODY_PART_SIDE.RR))
            {
                // Front prefabs placed on rear sides are tagged with the rear category. For
                // example, a model with only a RIM_FRONT prefab gets four rims, two of them tagged
                // RIM_REAR, so rear lookups and AdjustRearRimSize still find them.
                wheelPartCategory = GetRearMatchingCategory(partCategory);
            }

            GameObject wheelParent = EB.Util.GetObjectExactMatch(attribute._parentObj, "Wheel_" + side.ToString() + "_a");
            GameObject addedObject = AssemblePart(attribute, wheelParent.transform, wheelPartCategory);

            // Blur rims start hidden. Only the root MeshRenderer is turned off here, whereas
            // AssembleRim hides every renderer under the rim.
            if (addedObject != null && (wheelPartCategory == CarDB.PART_CATEGORY.RIM_BLUR_FRONT || wheelPartCategory == CarDB.PART_CATEGORY.RIM_BLUR_REAR))
            {
                MeshRenderer meshRenderer = addedObject.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    meshRenderer.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Maps a front wheel category to its rear twin. Any other category is returned unchanged.
    /// </summary>
    private CarDB.PART_CATEGORY GetRearMatchingCategory(CarDB.PART_CATEGORY frontCategory)
    {
        switch (frontCategory)
        {
            case CarDB.PART_CATEGORY.RIM_FRONT:
                return CarDB.PART_CATEGORY.RIM_REAR;
            case CarDB.PART_CATEGORY.RIM_BLUR_FRONT:
                return CarDB.PART_CATEGORY.RIM_BLUR_REAR;
            case CarDB.PART_CATEGORY.TIRE_FRONT:
                return CarDB.PART_CATEGORY.TIRE_REAR;
            default:
                return frontCategory;
        }
    }

    /// <summary>
    /// True when the model has an attribute for the category, even if that attribute has no prefab.
    /// </summary>
    private bool PartExist(CarDB.PART_CATEGORY partCategory)
    {
        if (_carModelAttributes == null)
        {
            return false;
        }

        return (_carModelAttributes.GetModelAttribute(partCategory) != null);
    }

    private bool IsFrontWheelPart(CarDB.PART_CATEGORY partCategory)
    {
        return ((partCategory == CarDB.PART_CATEGORY.RIM_FRONT) ||
                (partCategory == CarDB.PART_CATEGORY.RIM_BLUR_FRONT) ||
                (partCategory == CarDB.PART_CATEGORY.TIRE_FRONT));
    }

    private bool IsRearWheelPart(CarDB.PART_CATEGORY partCategory)
    {
        return ((partCategory == CarDB.PART_CATEGORY.RIM_REAR) ||
                (partCategory == CarDB.PART_CATEGORY.RIM_BLUR_REAR) ||
                (partCategory == CarDB.PART_CATEGORY.TIRE_REAR));
    }

    /// <summary>
    /// Returns null and creates nothing when the attribute has no prefab. Otherwise the copy sits
    /// at the parent's origin with zero rotation and unit scale, is tagged with the given category
    /// so later searches find it, and is recorded in _addedParts.
    /// </summary>
    private GameObject AssemblePart(CarModelAttributes.CarModelAttribute attribute, Transform parentTransform, CarDB.PART_CATEGORY category)
    {
        if (attribute._assetPrefab == null)
        {
            return null;
        }

        GameObject newObject = (GameObject)GameObject.Instantiate(attribute._assetPrefab);

        newObject.transform.parent = parentTransform;
        newObject.transform.localPosition = Vector3.zero;
        newObject.transform.localEulerAngles = Vector3.zero;
        newObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        CarPartCategory component = newObject.AddComponent<CarPartCategory>();
        component.Category = category;

        _addedParts.Add(newObject);
        return newObject;
    }

    public void DebugAssembleCar()
    {
    }

    public void  DebugDisassembleCar()
    {
    }
}
