/*
 * Shows and hides partition objects under z_track per painted world region as the attached camera
 * renders. WorldLoaded, run after Start, loads the region data, pairs each region with a child
 * named Partition_ plus its id, leaving out regions without one, and deactivates hidden-layer
 * objects. OnPreRender finds the region under the camera's x and z position and activates a
 * partition when it is that region, or is visible from it and inside the view frustum.
 * EnableAllForAFrame turns every partition on until the next OnPreRender re-culls them.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class PartitionCull : MonoBehaviour
{
    private class RegionInfo
    {
        public EBWorldPainterData.Region region;
        public bool enabled;
        public GameObject partition;
    }

    private EBWorldPainterData worldPainterData;
    private List<RegionInfo> regionInfos;


    void Start()
    {
        regionInfos = new List<RegionInfo>();
    }
    
    void OnPreRender()
    {
        if (regionInfos.Count == 0)
            return;

        EBWorldPainterData.Region[] regions = worldPainterData.RegionsPointIsInside(new EBWorldPainterData.Point(transform.position.x, transform.position.z));
        // Only the first containing region is used; outside every region the id is -1 and
        // seesRegion below is true for all, so only the frustum test decides.
        int currentRegionId = (regions.Length > 0) ? regions[0].id : -1;

        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);

        for (int i = 0; i < regionInfos.Count; ++i)
        {
            RegionInfo regionInfo = regionInfos[i];
            bool seesRegion = (regions.Length == 0 || regions[0].SeesRegion(regionInfo.region));
            bool isInFrustum = GeometryUtility.TestPlanesAABB(planes, regionInfo.region.bounds);

            bool visible = (currentRegionId == regionInfo.region.id) || (seesRegion && isInFrustum);
            // The cached flag limits SetActive calls to frames where visibility actually changes.
            if (regionInfo.enabled != visible)
            {
                regionInfo.partition.SetActive(visible);
                regionInfo.enabled = visible;
            }
        }
    }

    public void EnableAllForAFrame()
    {
        if (regionInfos.Count == 0)
            return;

        foreach (RegionInfo regionInfo in regionInfos)
        {
            if (!regionInfo.enabled)
            {
                regionInfo.partition.SetActive(true);
                regionInfo.enabled = true;
            }
        }
    }

    public void WorldLoaded()
    {
        regionInfos.Clear();

        GameObject worldPainterDataGo = GameObject.Find("WorldPainterData");
        if (worldPainterDataGo == null)
            return;

        worldPainterData = worldPainterDataGo.GetComponent<EBWorldPainterData>();
        GameObject zTrack = GameObject.Find("z_track");

        if (worldPainterData == null || zTrack == null)
            return;

        worldPainterData.Unpack();

        for (int i = 0; i < worldPainterData.regions.Count; ++i)
        {
            RegionInfo regionInfo = new RegionInfo();
            regionInfo.region = worldPainterData.regions[i];
            regionInfo.partition = EB.Util.GetObjectExactMatch(zTrack, "Partition_" + regionInfo.region.id);
            if (regionInfo.partition != null)
            {
                // Every partition starts active so the cached flag matches the object before the
                // first cull.
                regionInfo.partition.SetActive(true);
                regionInfo.enabled = true;
                regionInfos.Add(regionInfo);
            }
        }

        KillHiddenChildren(zTrack.transform);

        if (RenderQualitySettings.IsSlowDevice())
        {
            foreach (RegionInfo regionInfo in regionInfos)
            {
                ParticleSystem[] particleSystems = regionInfo.partition.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem particleSystem in particleSystems)
                {
                    particleSystem.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// A child on a hidden layer is deactivated and its subtree is not visited; other children are
    /// searched recursively.
    /// </summary>
    void KillHiddenChildren(Transform t)
    {
        foreach (Transform child in t)
        {
            if (ObjectIsOnHiddenLayer(child))
            {
                child.gameObject.SetActive(false);
            }
            else
            {
                KillHiddenChildren(child);
            }
        }
    }

    bool ObjectIsOnHiddenLayer(Transform t)
    {
        // For an object on layer 5 the bit is 1 << 5 = 32, and the object counts as hidden when
        // that bit is set in the platform mask.
        return t.gameObject && (((1 << t.gameObject.layer) & RenderQualitySettings.m_platformHiddenLayerMask) != 0);
    }
}
