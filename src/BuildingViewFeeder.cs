/*
 * Fades the alpha of a progress mesh on a feeder building to show how far its wait has run, and
 * restarts the fade whenever the building is harvested. Init binds the building, hides the mesh
 * and builds a polling coroutine. OnEnable and the harvest handler start that coroutine, and
 * OnDestroy drops the harvest subscription. The coroutine and the handler share the cached
 * material, the color and the stored enumerator.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

class BuildingViewFeeder : BuildingView
{
    [Header("Feeder Properties")]
    public Renderer ProgressMesh;
    [Range(0, 1)]
    public float MinAlpha = 0.55f;

    /// <summary>
    /// Per-renderer material copy taken from Renderer.material, so alpha changes affect only this
    /// feeder.
    /// </summary>
    private Material mat;
    private Color color;

    private Logic.Farm.Buildings.Building building = null;
    IEnumerator troughCoroutine;

    public override void Init( FarmDataView farmDataView, Logic.Farm.Buildings.BaseBuilding baseBuilding )
    {
        base.Init( farmDataView, baseBuilding );

        building = baseBuilding as Logic.Farm.Buildings.Building;
        if ( building != null )
        {
            building.OnHarvest += Building_OnHarvest;
        }

        if ( ProgressMesh != null )
        {
            mat = ProgressMesh.material;
            color = mat.color;
            // Starts fully transparent; the coroutine raises alpha from here.
            color.a = 0;
            mat.color = color;

            if ( building != null )
            {
                // Started here if the object is already active; otherwise OnEnable starts it, so the
                // fade runs only once the object is active.
                troughCoroutine = animateTroughSize();
                if ( gameObject.activeInHierarchy )
                {
                    StartCoroutine( troughCoroutine );
                }
            }
        }
    }

    /// <summary>
    /// Stops the running cycle and starts a new one, so the trough updates at once instead of after
    /// the current one-to-two-second pause.
    /// </summary>
    void Building_OnHarvest()
    {
        if ( troughCoroutine != null )
        {
            StopCoroutine( troughCoroutine );
        }

        if ( gameObject.activeInHierarchy )
        {
            troughCoroutine = animateTroughSize();
            StartCoroutine( troughCoroutine );
        }
    }

    protected override void OnDestroy()
    {
        if ( building != null )
        {
            building.OnHarvest -= Building_OnHarvest;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Each pass computes a target alpha, eases toward it, then sleeps. Example: Waiting with
    /// WaitProgress 0.5 and MinAlpha 0.55 gives Lerp(1, 0.55, 0.5) = 0.775.
    /// </summary>
    IEnumerator animateTroughSize()
    {
        while ( ProgressMesh != null )
        {
            float alpha = 0;
            if ( building.State == Logic.Farm.Buildings.Building.BuildingState.Waiting )
            {
                alpha = Mathf.Lerp( 1.0f, MinAlpha, building.WaitProgress );
            }
            else
            {
                alpha = 0;
            }

            float prevTime = Time.time;
            // Eases only upward. When the target is below the current alpha, the loop is skipped
            // and the assignment after it sets the lower value in one step.
            while ( alpha - color.a > 0.001f )
            {
                float dt = Time.time - prevTime;
                prevTime = Time.time;

                // At 60 fps dt is about 0.0167, so the factor is about 0.133 and each frame closes
                // roughly 13% of the remaining gap.
                color.a = Mathf.Lerp( color.a, alpha, dt * 8 );
                mat.color = color;
                yield return null;
            }

            color.a = alpha;
            mat.color = color;

            // Pauses between 1 and 2 seconds before polling the building state again.
            yield return new WaitForSeconds( UnityEngine.Random.value + 1 );
        }
    }

    void OnEnable()
    {
        base.OnEnable();

        // Resumes the stored enumerator when the object becomes active, including the first
        // activation after an Init that ran while inactive.
        if ( troughCoroutine != null )
        {
            StartCoroutine( troughCoroutine );
        }
    }
}
