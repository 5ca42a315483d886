/*
 * Plays particles, an animation and sound when a trigger decoration's data changes, with a
 * cooldown between plays. Init subscribes for the Trigger interaction and sets the cooldown.
 * OnDataChange checks the cooldown and calls triggerFX, and OnDestroy unsubscribes.
 */
using Logic.Farm.Buildings;
using UnityEngine;

class DecorationViewTrigger : DecorationView
{
    [Header( "Trigger Properties" )]
    public GameObject FxRoot;
    public Animation Animation;
    [Range(1,10)]
    public float MinTimeBetweenTrigger = 1;

    private float lastTriggerTime;
    /// <summary>
    /// Cooldown in seconds; it starts at 1 and Init only ever raises it.
    /// </summary>
    private float minTriggerTime = 1;

    private AudioGroup group;

    protected override void Awake()
    {
        // Starting the clock here ignores triggers during the first cooldown after Awake.
        lastTriggerTime = Time.time;
        group = GetComponent<AudioGroup>() as AudioGroup;
        base.Awake();
    }

    public override void Init( FarmDataView farmDataView , BaseBuilding building )
    {
        base.Init( farmDataView , building );

        Decoration decoration = building as Decoration;
        if ( decoration != null )
        {
            switch ( decoration.Definition.Interaction )
            {
                case DecorationDefinition.DecorationInteractionTypes.Trigger:
                    decoration.OnDataChange += OnDataChange;
                    break;
            }
        }

        // The cooldown is the largest of 1, MinTimeBetweenTrigger and the particle length.
        // Example: MinTimeBetweenTrigger 2 and a 3.5-second ParticleGroup give 3.5, so a new play
        // starts only after the particles have run their full length.
        minTriggerTime = Mathf.Max( minTriggerTime, MinTimeBetweenTrigger );
        if ( FxRoot != null)
        {
            ParticleGroup particleGroup = FxRoot.GetComponentInChildren<ParticleGroup>() as ParticleGroup;
            if ( particleGroup != null )
            {
                minTriggerTime = Mathf.Max( minTriggerTime , particleGroup.Length );
            }
        }
    }

    protected override void OnDestroy()
    {
        if ( Decoration != null )
        {
            Decoration.OnDataChange -= OnDataChange;
        }
        base.OnDestroy();
    }

    void OnDataChange( Logic.Farm.Buildings.Decoration.DecorationData decorationData )
    {
        switch ( Decoration.Definition.Interaction )
        {
            case DecorationDefinition.DecorationInteractionTypes.Trigger:
                {
                    if ( Time.time - lastTriggerTime < minTriggerTime )
                    {
                        return;
                    }

                    // With neither particles nor an animation there is nothing visible to play,
                    // and the cooldown is not spent. Sound alone does not count.
                    if ( FxRoot == null && Animation == null )
                    {
                        return;
                    }
                    lastTriggerTime = Time.time;

                    triggerFX();
                }
                break;
        }
    }

    /// <summary>
    /// Each part is optional and plays on its own; the particle group is looked up again on every
    /// call.
    /// </summary>
    void triggerFX()
    {
        if ( FxRoot != null )
        {
            ParticleGroup particleGroup = FxRoot.GetComponentInChildren<ParticleGroup>() as ParticleGroup;
            if ( particleGroup != null )
            {
                particleGroup.Play();
            }
        }

        if ( Animation != null )
        {
            Animation.Play();
        }

        if (group != null) {
            group.Play();
        }
    }
}
