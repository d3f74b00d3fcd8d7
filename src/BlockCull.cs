/*
 * Shows or hides groups of mesh renderers before each render of this camera, depending on whether
 * each group's combined bounding box is inside the view frustum. AddBlock registers a block by
 * collecting the renderers under its "z_merged" child that are not on a platform-hidden layer and
 * merging their bounds. It also deactivates hidden-layer objects and, on slow devices, particle
 * systems. OnPreRender tests each stored box against the frustum planes and only touches renderers
 * whose visibility changed. WorldLoaded can switch all culling off, and TrackUnloaded drops the
 * registered blocks.
 */
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof (Camera))]
[ExecuteInEditMode]
public class BlockCull : MonoBehaviour 
{
    //-------------------------
    private void Start()
    {
    }

    //-------------------------
	void OnPreRender() 
    {
        // When culling is off, renderers keep whatever enabled state they last had.
        if ( isDisabled )
        {
            return;
        }

        // Planes are recomputed on every render, so they follow any camera movement or change to
        // the projection.
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes( camera );

        foreach ( BlockInfo blockInfo in gameBlockInfo )
        {
            bool inFrustum = false;

            inFrustum = GeometryUtility.TestPlanesAABB( planes, blockInfo.bounds );

            // The cached flag means renderer.enabled is written only when a block crosses the
            // frustum boundary, not on every frame.
            if ( blockInfo.enabled != inFrustum )
            {
                foreach ( MeshRenderer renderer in blockInfo.meshRenderers )
                {
                    // Unity treats a destroyed renderer as false, so renderers destroyed after
                    // registration are skipped instead of throwing.
                    if ( renderer )
                    {
                        renderer.enabled = inFrustum;
                    }
                }
                blockInfo.enabled = inFrustum;
            }
        }
	} 

    //-------------------------
    public void EnableAllForAFrame()
    {
        // Turns every culled block back on and marks it enabled. The next OnPreRender tests all
        // blocks again and hides those outside the frustum, so everything stays visible only until
        // that render.
        if ( isDisabled )
        {
            return;
        }

        foreach ( BlockInfo blockInfo in gameBlockInfo )
        {
            if ( !blockInfo.enabled )
            {
                foreach ( MeshRenderer renderer in blockInfo.meshRenderers )
                {
                    if ( renderer )
                    {
                        renderer.enabled = true;
                    }
                }
                blockInfo.enabled = true;
            }
        }
    }

    //-------------------------
    public void AddBlock( GameObject block )
    {
        Transform merged = block.transform.Find( "z_merged" );
        // Blocks without a "z_merged" child are not registered, and the hidden-layer and particle
        // handling below is skipped for them too.
        if ( merged == null || merged.gameObject == null )
        {
            // console blocks
            return;
        }
        GameObject mergedGO = merged.gameObject;

        BlockInfo info = new BlockInfo();
        info.enabled = true;
        info.bounds = new Bounds();
        info.meshRenderers = new List<MeshRenderer>();

        MeshRenderer[] meshRenderers = mergedGO.GetComponentsInChildren<MeshRenderer>();

        // The first qualifying renderer's bounds seed the box and later ones are encapsulated, so
        // the default Bounds at the origin never stretches it. If no renderer qualifies, the block
        // has an empty renderer list and toggling it does nothing.
        bool boundsInitialized = false;
        foreach( MeshRenderer meshRenderer in meshRenderers )
        {
            if ( !ObjectIsOnHiddenLayer( meshRenderer.transform ) )
            {
                if ( !boundsInitialized )
                {
                    info.bounds = meshRenderer.bounds;
                    boundsInitialized = true;
                }
                else
                {
                    info.bounds.Encapsulate( meshRenderer.bounds );
                }

                info.meshRenderers.Add( meshRenderer );
            }
        }

        gameBlockInfo.Add( info );

        // set mesh renderers that should be hidden in game to inactive
        Transform[] childTransforms = block.GetComponentsInChildren<Transform>();
        // This scans the whole block, not only "z_merged". Renderers on hidden layers were already
        // left out of the culling list, so deactivating them does not clash with OnPreRender.
        foreach ( Transform t in childTransforms )
        {
            if ( ObjectIsOnHiddenLayer( t ) )
            {
                t.gameObject.SetActive( false );
            }
        }

        // If this is a slow device, hide all particles.
        if( RenderQualitySettings.IsSlowDevice() )
        {
            ParticleSystem[] particles = block.GetComponentsInChildren<ParticleSystem>();
            foreach( ParticleSystem ps in particles )
            {
                ps.gameObject.SetActive(false);
            }
        }
    }

    private bool ObjectIsOnHiddenLayer( Transform t )
    {
        // This tests the object's layer bit against the mask. For example, layer 9 gives 1 << 9 =
        // 512, so the object is hidden when bit 9 of the mask is set.
        return  t.gameObject &&
                ( ( ( 1 << t.gameObject.layer ) & RenderQualitySettings.m_platformHiddenLayerMask ) != 0 );
    }

    public void WorldLoaded()
    {
        GameObject dataGO = GameObject.Find("WorldPainterData");
        if( dataGO != null )
        {
            EBWorldPainterData worldPainterData = dataGO.GetComponent<EBWorldPainterData>();
            GameObject zTrack = GameObject.Find("z_track");
            if ( worldPainterData != null && zTrack != null )
            {
                // Culling is off only when the "WorldPainterData" object carries
                // EBWorldPainterData and a "z_track" object also exists. Any other outcome turns
                // culling back on, so each world load sets the flag afresh.
                isDisabled = true;
                return;
            }
        }
        isDisabled = false;
    }

    public void TrackUnloaded()
    {
        // Only the list is cleared; renderer enabled states are left as they were.
        gameBlockInfo.Clear();
    }

    //------------------------------------
    bool isDisabled = false;
    List<BlockInfo> gameBlockInfo = new List<BlockInfo>();
    private class BlockInfo
    {
        public bool enabled;
        public Bounds bounds;
        public List<MeshRenderer> meshRenderers;
    }
}
