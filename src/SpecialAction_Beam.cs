/*
 * Implements a charged beam. After a charge-up delay it spawns an arc effect running from this
 * object to a movable end point. Each frame, LateUpdate casts a ray toward the target and records
 * the nearest hit that is not the owner. Tick then damages whatever was last hit, with the damage
 * scaled up over the action's duration by a curve. Ended cancels a pending beam, removes the arc,
 * fades the sounds and clears the hit so damage stops. LateUpdate asks the component to stop the
 * action once the ray hits nothing.
 */
using UnityEngine;

//Select a target and fire into it until it dies or goes out of range.
public class SpecialAction_Beam : SpecialAction_Aimed
{
    public float ChargeUpTime;
    public float DamagePerSecond;
    public AnimationCurve DamageBonusCurve;
    public ArcReactor_Arc BeamPrefab;
    public Transform BeamTarget;
    public AudioEffect ChargeUpSound;
    public AudioEffect BeamSound;    
    public AudioEffect BeamReleaseSound;
    public AudioEffect BeamStopSound;
    public GameObject ImpactPrefab;
    /// <summary>
    /// Minimum number of seconds between impact effects spawned here; it is also passed along with
    /// each damage hit.
    /// </summary>
    public float ImpactEffectCooldown;

    private ArcReactor_Arc beamInstance;
    private Collider lastHitCollider;
    private GameObject lastHitObject;
    private Vector3 lastHitLocation;
    private Vector3 lastHitNormal;
    private float lastImpactEffectTime;

	public override bool CanStart(bool replicated)
	{
		bool b = base.CanStart(replicated);
		
        if(b == false)
            return false;

        // The aim is worked out here so that the target and range checks below use the current
        // target.
        CalculateAim(replicated);

        GameObject target = cachedTarget.GetObject();

        if(target == null)
        {
            ShowErrorMessage("No target selected");
            return false;
        }

        // Comparing squared distances avoids a square root: with Range 40 the limit is 1600, so a
        // target 50 units away (2500) is refused.
        if((target.transform.position - transform.position).sqrMagnitude > Range * Range)
        {
            ShowErrorMessage("Target out of range");
            return false;
        }
        
        return true;
    }

    private void ShowErrorMessage(string text)
    {
        // Only the local player controlling this owner sees the message.
        if(PlayerService.Instance.LocalPlayer != null && PlayerService.Instance.LocalPlayer.Controlled != null && PlayerService.Instance.LocalPlayer.Controlled.gameObject == Component.gameObject)
        {
            UIScreen_HUD hudScreen = UIService.Instance.GetScreen<UIScreen_HUD>();
            UIQuickMessage quickMessage = hudScreen.CreateQuickMessage(hudScreen.QuickMessage.gameObject);
            if(quickMessage != null)
            {
                quickMessage.Label.text = text;
                quickMessage.Label.color = Color.red;
            }
        }
    }

    protected override void PostInit()
    {
        base.PostInit();
    }

    public override void PopulateInfoPanel(UIInfoPanel panel)
	{
        base.PopulateInfoPanel(panel);

        UIInfoPanel_Ability abilityPanel = panel as UIInfoPanel_Ability;

		if(abilityPanel != null && DamagePerSecond > 0)
		{
            abilityPanel.AddStat("Damage Per Second", DamagePerSecond.ToString("N0"), UIInfoPanel_Stats.EStatSymbol.None);
        }
	}
    
    public override void StartAction(bool replicated)
	{
		base.StartAction(replicated);
        
        if (Component == null)
            return;

        CalculateAim(replicated);
        ChargeUpSound.StartAudio();
        // Unity's Invoke runs StartBeam after ChargeUpTime seconds; Ended cancels it if the action
        // stops first.
        Invoke("StartBeam", ChargeUpTime);
    }

    private void StartBeam()
    {
        // Backdating by one cooldown lets the first impact effect spawn at once.
        lastImpactEffectTime = Time.time - ImpactEffectCooldown;
        BeamReleaseSound.StartAudio();
        BeamSound.StartAudio();
        
        GameObject drawnArc = GameManager.Instance.InstantiateGameObject(BeamPrefab.gameObject, transform.position, Quaternion.identity, false);
		
		if (drawnArc != null)
		{
            // Parenting keeps the arc attached to this object as it moves.
            drawnArc.transform.parent = transform;
            beamInstance = drawnArc.GetComponentInParent<ArcReactor_Arc>();
			
			if (beamInstance != null)
			{
                // The arc runs from this transform to BeamTarget. BeamTarget starts at the
                // emitter, and LateUpdate moves it to the hit point each frame.
                beamInstance.lifetime = Duration;
                beamInstance.shapeTransforms = new Transform[2];
                beamInstance.shapeTransforms[0] = transform;
                beamInstance.shapeTransforms[1] = BeamTarget;
                BeamTarget.transform.position = transform.position;
            }
        }
    }

    public override void Ended()
    {
        base.Ended();
        CancelInvoke("StartBeam");
        
        if (beamInstance != null)
		{
            GameManager.Instance.DestroyOrRecycleObject(beamInstance.gameObject);
            beamInstance = null;
        }

        ChargeUpSound.FadeOut();
        BeamReleaseSound.FadeOut();
        BeamSound.FadeOut();
        BeamStopSound.StartAudio();
        // Cleared so that Tick deals no more damage after the action ends.
        lastHitObject = null;
    }

    public override void Tick()
    {
        base.Tick();
        
        if(lastHitObject != null)
        {
            DamageComponent damageComponent = lastHitObject.GetComponent<DamageComponent>();

            if(damageComponent != null)
            {
                // The curve is read at the fraction of Duration elapsed, clamped to 0..1, and
                // damage for this tick is DamagePerSecond * deltaTime * (1 + curve value). With
                // 100 DPS, a 0.02 s frame and a curve value of 0.5, that comes to 3.
                float progress = DamageBonusCurve.Evaluate(Mathf.Clamp((Time.time - TimeStarted) / Duration, 0.0f, 1.0f));
                DamageComponent.DamageInfo info = new DamageComponent.DamageInfo();
                info.Damage = DamagePerSecond * Time.deltaTime * (1.0f + progress);
                info.Collider = lastHitCollider;
                info.ImpactPoint = lastHitLocation;
                info.ImpactNormal = lastHitNormal;
                info.Instigator = Component.gameObject;
                // The instance ID identifies this beam as the damage source.
                info.SourceID = GetInstanceID();
                info.ImpactEffectCooldown = ImpactEffectCooldown;
                damageComponent.Damage(info);
            }
        }
    }

    private void LateUpdate()
    {
        if(beamInstance != null)
        {
            // A live target is followed as it moves; otherwise the beam points at the cached aim
            // point.
            Vector3 aimLocation = cachedAimLocation;
            GameObject target = cachedTarget.GetObject();

            if(target != null)
            {
                aimLocation = target.transform.position;
            }

            Vector3 unitDir = (aimLocation - transform.position).normalized;

            lastHitObject = null;
            // The defaults assume nothing is hit, placing the end point at full Range along the
            // beam.
            lastHitLocation = transform.position + unitDir * Range;
            lastHitNormal = Vector3.zero;
            float distance = Mathf.Infinity;
            RaycastHit[] hits = Physics.RaycastAll(transform.position, unitDir, Range);

            if (hits != null)
            {
                for (int i = 0; i < hits.Length; i++)
                {
                    if (hits[i].collider != null && hits[i].collider.gameObject != null)
                    {
                        CollisionComponent collision = CollisionComponent.GetRootCollisionComponent(hits[i].collider.gameObject);

                        if(collision == null)
                            continue;

                        // Hits on the owner, or on colliders without a root CollisionComponent,
                        // are skipped; the nearest of the remaining hits wins.
                        if(collision.gameObject == Component.gameObject)
                            continue;

                        if(hits[i].distance < distance)
                        {
                            distance = hits[i].distance;
                            lastHitCollider = hits[i].collider;
                            lastHitObject = collision.gameObject;
                            lastHitLocation = hits[i].point;
                            lastHitNormal = hits[i].normal;
                        }
                    }
                }
            }

            BeamTarget.transform.position = lastHitLocation;
            
            // Impact effects are limited to one per ImpactEffectCooldown seconds, and they spawn
            // even when the ray hit nothing.
            if(ImpactPrefab != null && Time.time - lastImpactEffectTime > ImpactEffectCooldown)
            {
                GameManager.Instance.InstantiateGameObject(ImpactPrefab, lastHitLocation, Quaternion.identity, true);
                lastImpactEffectTime = Time.time;
            }

            if(lastHitObject == null)
            {
                // A clear ray, for example because the target moved beyond Range, ends the action.
                Component.StopAction(this);
            }
        }
    }
}
