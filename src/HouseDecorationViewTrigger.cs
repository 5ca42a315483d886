/*
 * Plays effects when the decoration model raises OnInteractionTrigger. Init subscribes only for
 * the Trigger interaction type and raises the cooldown to the largest of the 1-second default,
 * MinTimeBetweenTrigger and the length of any particle group under FxRoot. triggerFX ignores calls
 * inside the cooldown and also when neither FxRoot nor Animation is set. Otherwise it plays the
 * FxRoot particle group (or FxRoot's audio group if there is no particle group), then the
 * Animation, then this object's own AudioGroup.
 */
using Logic.Farm.House.Furniture;
using UnityEngine;

class HouseDecorationViewTrigger : HouseDecorationView
{
    #region Exposed Variables

    [Header("Trigger Properties")]
    public GameObject FxRoot;

    public Animation Animation;

    [Range(1f, 10f)]
    public float MinTimeBetweenTrigger = 1f;
    #endregion
    #region Unity Methods

    protected override void Awake()
    {
        // Starting the clock at Awake makes the first trigger also wait out the cooldown.
        lastTriggerTime = Time.time;
        group = GetComponent<AudioGroup>();

        base.Awake();
    }

    public override void Init(HouseDataView farmDataView, BaseFurniture building)
    {
        base.Init(farmDataView, building);

        var hdecoration = building as HouseDecoration;
        
        if(hdecoration != null)
        {
            var type = hdecoration.Definition.Interaction;

            switch (type)
            {
                case HouseDecorationDefinition.HouseDecorationInteractionTypes.Trigger:
                    hdecoration.OnInteractionTrigger += OnInteractionTrigger;
                    break;
            }
        }

        // The cooldown can only grow here. For example, MinTimeBetweenTrigger 1 and a particle
        // length of 3 give 3 seconds.
        minTriggerTime = Mathf.Max(minTriggerTime, MinTimeBetweenTrigger);

        if (FxRoot != null)
        {
            var pgroup = FxRoot.GetComponentInChildren<ParticleGroup>();
            
            if(pgroup != null)
            { 
                minTriggerTime = Mathf.Max(minTriggerTime, pgroup.Length);
            }
        }
    }

    protected override void OnDestroy()
    {
        if (Decoration != null)
        {
            Decoration.OnInteractionTrigger -= OnInteractionTrigger;
        }

        base.OnDestroy();
    }
    #endregion

    #region Private Variables
    private float lastTriggerTime;

    private AudioGroup group;

    /// <summary>
    /// Default floor for the cooldown, before Init raises it.
    /// </summary>
    private float minTriggerTime = 1f;

    #endregion


    #region Private Methods

    void OnInteractionTrigger()
    {
        var type = Decoration.Definition.Interaction;

        switch(type)
        {
            case HouseDecorationDefinition.HouseDecorationInteractionTypes.Trigger:
                triggerFX();
                break;
        }
    }

    private void triggerFX()
    {
        // Having only the AudioGroup on this object is not enough to fire; FxRoot or Animation
        // must be set.
        if (Time.time - lastTriggerTime < minTriggerTime || (FxRoot == null && Animation == null))
        {
            return;
        }

        lastTriggerTime = Time.time;

        if (FxRoot != null)
        {
            var particle = FxRoot.GetComponentInChildren<ParticleGroup>();

            if(particle != null)
            {
                particle.Play();
            }
            else
            {
                var audioGroup = FxRoot.GetComponentInChildren<AudioGroup>();

                if(audioGroup != null)
                {
                    audioGroup.Play();
                }
            }
        }

        if (Animation != null)
        {
            Animation.Play();
        }

        if (group != null)
        {
            group.Play();
        }
    }
    #endregion
}
