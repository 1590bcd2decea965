/*
 * Keeps a per-character table of summed stat modifiers and a list of active timed modifier
 * instances that feed it. ApplyTimedModifier resolves the source profile, then either returns,
 * refreshes or stacks onto an existing instance, or instantiates a new copy. A new copy has its
 * stats scaled by matching armor set bonuses and added to the table, its scripted hooks run, and
 * its character and weapon visuals spawned. Update counts down positive durations and removes
 * expired entries. RemoveTimedModifier subtracts stats times stacks, runs removal hooks, detaches
 * and delay-destroys visuals, and destroys the copy, while durations of -1 or 0 never count down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterModifierHandler : MonoBehaviour
{
	private CharacterHandler characterHandler;
	private CharacterDelegates characterDelegates;
	private CharacterEquipmentHandler equipmentHandler;

	public CharacterHandler getCharacterHandler { get { return characterHandler; } }
	public CharacterDelegates getCharacterDelegates { get { return characterDelegates; } }
	private Data_ArmorSet currentlyEquippedSet { get { return equipmentHandler.getCurrentlyEquippedArmorSet; } }

	/// <summary>
	/// Running total per stat of every contribution passed to ChangeModifierStat; a stat never
	/// touched reads as 0.
	/// </summary>
	Dictionary<ModifierStatType, float> modifierStats = new Dictionary<ModifierStatType, float>();
	/// <summary>
	/// Holds instantiated copies, each with originalProfile set to the asset it came from. Apply
	/// matches by originalProfile, while remove, has and stack-count lookups match by name
	/// substring.
	/// </summary>
	List<Profile_ModifierEffect> activeTimedModifiers = new List<Profile_ModifierEffect>();

	public List<Profile_ModifierEffect> getActiveTimedModifiers { get { return activeTimedModifiers; } }

	bool didInit;

	[System.Serializable]
	public enum ModifierStatType
	{
		None,
		MaxHP_Percentage = 10,
		MaxHP_Flat = 20,
		MaxStamina_Percentage = 30,
		MaxStamina_Flat = 40,
		StaminaRegen = 50,
		AllDamageTaken = 60,
		AllDamageDone = 70,
		AllDamageDoneAtFullHP = 75,
		MeleeDamageDone = 78,

		BackstabDamage = 80,
		LifeSteal = 85,

		ParryHeal = 90,

		ProjectileDamage = 100,

		ParryBreathGained = 110,
		ParryTime = 115,
		MassGainedFromKilling = 120,

		ArdorGained = 130,

	}

	public void Init()
	{
		characterHandler = GetComponent<CharacterHandler>();
		equipmentHandler = characterHandler.getEquipmentHandler;
		characterDelegates = characterHandler.getDelegates;
		characterHandler.getDelegates.delegate_onDeath += OnDeath;

		didInit = true;
	}

	void Update()
	{
		if (!didInit)
		{
			return;
		}

		HandleTimedModifiers();
	}

	void OnDeath(CharacterHandler character)
	{
		for (int i = 0; i < activeTimedModifiers.Count; i++)
		{
			if (activeTimedModifiers[i].getRemovedOnDeath)
			{
				RemoveTimedModifier(activeTimedModifiers[i]);
				// Removal shifts the next element into slot i, so the index steps back to avoid
				// skipping it.
				i--;
			}
		}
	}

	void HandleTimedModifiers()
	{
		if (activeTimedModifiers.Count == 0)
		{
			return;
		}

		for (int i = 0; i < activeTimedModifiers.Count; i++)
		{
			// Only positive durations tick, so -1 and 0 entries persist until removed on death or
			// by an explicit call.
			if (activeTimedModifiers[i].currentDuration > 0f)
			{
				activeTimedModifiers[i].currentDuration -= Time.deltaTime;

				if (activeTimedModifiers[i].currentDuration <= 0f)
				{
					RemoveTimedModifier(activeTimedModifiers[i]);
					i--;
				}
			}
		}
	}

	/// <summary>
	/// Adds a delta rather than setting a value; listeners receive the new total, e.g. +10 then -10
	/// reports 10 then 0.
	/// </summary>
	public void ChangeModifierStat(ModifierStatType statType, float value)
	{
		if (!modifierStats.ContainsKey(statType))
		{
			modifierStats.Add(statType, value);
		}
		else
		{
			modifierStats[statType] += value;
		}


		delegate_ModifierValueChanged?.Invoke(statType, modifierStats[statType]);
	}

	public float GetModifierValue(ModifierStatType statType)
	{
		if (!modifierStats.ContainsKey(statType))
		{
			return 0;
		}

		return modifierStats[statType];
	}

	public delegate void Delegate_ModifierValueChanged(ModifierStatType modifierType, float newValue);
	public delegate void Delegate_TimedModifierAdded(Profile_ModifierEffect modifierEffect, float currentDuration, float maxDuration, int stacksApplied);
	public delegate void Delegate_TimedModifierRemoved(Profile_ModifierEffect modifierEffect);

	public Delegate_ModifierValueChanged delegate_ModifierValueChanged;
	public Delegate_TimedModifierAdded delegate_timedModifierEffectAdded;
	public Delegate_TimedModifierAdded delegate_timedModifierEffectRefreshed;
	public Delegate_TimedModifierRemoved delegate_timedModifierEffectRemoved;

	/// <summary>
	/// A currentDuration of 0 means none was given and a maxDuration of 0 means copy
	/// currentDuration. The return value is the active instance that now represents this modifier.
	/// </summary>
	public Profile_ModifierEffect ApplyTimedModifier(Profile_ModifierEffect timedModifier, float currentDuration = 0, float maxDuration = 0, int stacksCount = 1)
	{
		// An active copy passed in is redirected to its source asset, so the originalProfile
		// comparisons below match.
		if (timedModifier.originalProfile != null)
		{
			timedModifier = timedModifier.originalProfile;
		}

		if (timedModifier == null)
		{
			return null;
		}

		// -1 marks a duration that Update never counts down.
		if (currentDuration == 0)
		{
			currentDuration = -1;
		}

		// For a non-stackable modifier, an existing copy that is unlimited or has more time left
		// than requested is returned untouched. With 10 s left and 5 requested, the old copy wins;
		// with 15 requested, this falls through to the refresh below.
		if (!timedModifier.getCanStack)
		{
			foreach (Profile_ModifierEffect effect in activeTimedModifiers)
			{
				if (effect.originalProfile == timedModifier)
				{
					if (effect.currentDuration == -1 || effect.currentDuration > currentDuration)
					{
						return effect;
					}
				}
			}
		}

		// With no duration given, an already active modifier borrows the maxDuration of its
		// existing copy, so re-applying restores that copy's full length.
		if (currentDuration == -1)
		{
			if (HasTimedModifier(timedModifier))
			{
				foreach (Profile_ModifierEffect loopEffect in activeTimedModifiers)
				{
					if (loopEffect.originalProfile == timedModifier)
					{
						currentDuration = loopEffect.maxDuration;
						break;
					}
				}
			}
			else
			{
				currentDuration = -1;
			}
		}

		// A modifier applied with only currentDuration reports that same value as its maximum.
		if (maxDuration == 0)
		{
			maxDuration = currentDuration;
		}


		// Other modifiers of the same unique class are removed, while copies of this same source
		// are kept. The index steps back after each removal.
		if (timedModifier.getUniqueClass != Profile_ModifierEffect.UniqueClass.None)
		{
			for (int i = 0; i < activeTimedModifiers.Count; i++)
			{
				if (activeTimedModifiers[i].originalProfile == timedModifier)
				{
					continue;
				}

				if (activeTimedModifiers[i].getUniqueClass == timedModifier.getUniqueClass)
				{
					RemoveTimedModifier(activeTimedModifiers[i]);
					i--;
				}
			}
		}

		// An existing copy is refreshed when its remaining time is nonzero and shorter than the
		// new one, e.g. 3 s left and 8 applied gives 8. A copy at 0, the infinite marker, is never
		// shortened.
		foreach (Profile_ModifierEffect effect in activeTimedModifiers)
		{
			if (effect.originalProfile == timedModifier)
			{
				if(effect.currentDuration != 0 && effect.currentDuration < currentDuration)
				{
					effect.currentDuration = currentDuration;
					effect.maxDuration = maxDuration;

					delegate_timedModifierEffectRefreshed?.Invoke(timedModifier, currentDuration, maxDuration, stacksCount);
				}

				if (timedModifier.getCanStack)
				{
					// Clamps added stacks to the cap, e.g. max 5 with 4 held and 3 added applies
					// 1; a cap of -1 means unlimited.
					if (effect.getMaxStackSize != -1 && effect.getStacksCount + stacksCount > effect.getMaxStackSize)
					{
						stacksCount = effect.getMaxStackSize - effect.getStacksCount;
					}

					effect.IncreaseStacksCount(stacksCount);

					if (effect.getModifiedStats.Count > 0)
					{
						//Applying values
						foreach (KeyValuePair<ModifierStatType, float> values in effect.getModifiedStats)
						{
							// Only the newly added stacks' worth of each stat is added, so the
							// table keeps per-stack value × total stacks.
							ChangeModifierStat(values.Key, values.Value * stacksCount);
						}
					}
				}
				// The existing copy is returned whether or not it stacked or refreshed, so a
				// second instance is never created for the same source.
				return effect;
			}
		}

		//If the modifier is not active
		//Create the timed modifier and apply the stat modifications
		Profile_ModifierEffect createdProfile = Instantiate(timedModifier);
		// Working on an instantiated copy keeps duration, stacks and scaled stats off the shared
		// asset; originalProfile is the link used for matching later.
		createdProfile.originalProfile = timedModifier;
		createdProfile.IncreaseStacksCount(stacksCount);
		createdProfile.currentDuration = currentDuration;
		createdProfile.maxDuration = maxDuration;

		// Each equipped set bonus that lists this source multiplies every stat by 1 + amount/100,
		// e.g. amount 20 turns 10 into 12, and two matching bonuses compound. Values are scaled in
		// a scratch copy because writing to a dictionary while enumerating it throws.
		if(currentlyEquippedSet != null && createdProfile.getModifiedStats.Count > 0)
		{
			foreach(Data_ArmorSet.SetBonus setBonus in currentlyEquippedSet.getSetBonuses)
			{
				if(setBonus.getAffectedModifierEffects != null && setBonus.getAffectedModifierEffects.Contains(timedModifier))
				{
					temp_toModifiy = new Dictionary<ModifierStatType, float>(createdProfile.getModifiedStats);

					foreach(KeyValuePair<ModifierStatType, float> effectStat in createdProfile.getModifiedStats)
					{
						temp_toModifiy[effectStat.Key] *= 1f + setBonus.getTalentModifiedAmount / 100f;
					}

					foreach (KeyValuePair<ModifierStatType, float> modified in temp_toModifiy)
					{
						createdProfile.getModifiedStats[modified.Key] = modified.Value;
					}
				}
			}
		}
		// Empties the shared scratch dictionary so the next call starts from nothing.
		temp_toModifiy.Clear();

		if (createdProfile.getModifiedStats.Count > 0)
		{
			//Applying values
			foreach (KeyValuePair<ModifierStatType, float> values in createdProfile.getModifiedStats)
			{
				ChangeModifierStat(values.Key, values.Value);
			}
		}

		// Scripted hooks can change the copy's durations, for example to 0 for infinite, so the
		// values reported to listeners are read back afterwards.
		ProcessScriptedModifiers(createdProfile, true);

		currentDuration = createdProfile.currentDuration;
		maxDuration = createdProfile.maxDuration;

		// Called with true on apply and false in RemoveTimedModifier.
		createdProfile.ProcessExitConditions(this, true);

        ApplyWeaponEnchants(createdProfile);

        if (createdProfile.getCharacterEffect != null)
        {
            Transform spawnPoint;

            // Character effects sit at the Chest socket when the graphic has one, else at the
            // character root. The local position is zeroed to land on that anchor, and the effect
            // is recorded in ownedGraphics so removal can clean it up.
            if (characterHandler.getGraphicHandler.HasGraphicSocket("Chest"))
            {
                spawnPoint = characterHandler.getGraphicHandler.GetGraphicSocket("Chest").getSocketTransform;
            }
            else
            {
                spawnPoint = characterHandler.transform;
            }

			var createdEffect = Instantiate(createdProfile.getCharacterEffect, spawnPoint);
            createdEffect.transform.localPosition = Vector3.zero;
			createdProfile.ownedGraphics.Add(createdEffect);
		}

		activeTimedModifiers.Add(createdProfile);

		// Listeners receive the possibly hook-adjusted durations and the requested stack count.
		delegate_timedModifierEffectAdded?.Invoke(createdProfile, currentDuration, maxDuration, stacksCount);

		return createdProfile;
	}

	/// <summary>
	/// Runs keyed hooks stored on the modifier; apply is true when adding and false when removing.
	/// </summary>
	void ProcessScriptedModifiers(Profile_ModifierEffect targetModifier, bool apply)
    {
		if(targetModifier.getScriptedModifiers == null || targetModifier.getScriptedModifiers.Keys.Count == 0)
        {
			return;
        }

		// When any other active modifier carries a key of the same name, the whole set is skipped,
		// for applying and removing alike.
		if(activeTimedModifiers.Count > 1)
        {
			foreach (Profile_ModifierEffect effect in activeTimedModifiers)
			{
				if(effect == targetModifier)
                {
					continue;
                }

				foreach(KeyValuePair<string,object> scriptedModifiers in effect.getScriptedModifiers)
                {
					foreach (KeyValuePair<string, object> scriptedModifiersOfOther in targetModifier.getScriptedModifiers)
					{
						if(scriptedModifiers.Key == scriptedModifiersOfOther.Key)
                        {
							return;
                        }
					}
				}
			}
        }

		foreach(KeyValuePair<string, object> generalModifier in targetModifier.getScriptedModifiers)
        {
			if(generalModifier.Key == "Change Can Be Parried")
            {
				// The flag ends up as value == apply: a stored true gives true on apply and false
				// on removal, and a stored false does the reverse.
				characterHandler.getCharacterData.combatModule.canBeParried = (bool)generalModifier.Value == apply;
			}
			else if(generalModifier.Key == "Execute")
            {
				((Data_AnimationEvent_Special)generalModifier.Value).Execute(characterHandler);
			}
			else if (generalModifier.Key == "On Remove" && apply == false)
			{
				((Data_AnimationEvent_Special)generalModifier.Value).Execute(characterHandler);
			}
			else if (generalModifier.Key == "Infinite Duration" && apply == true)
            {
				// Zero durations are never decremented by Update and never overwritten by the
				// refresh branch, so the modifier lasts until removed.
				targetModifier.currentDuration = 0;
				targetModifier.maxDuration = 0;
			}
        }
    }

    /// <summary>
    /// Spawns one copy of the enchant prefab per renderer on each equipped weapon, and every
    /// particle system in that copy emits from its renderer's shape.
    /// </summary>
    public void ApplyWeaponEnchants(Profile_ModifierEffect modifierEffect)
    {
        if (modifierEffect.getWeaponEnchantPrefab != null && characterHandler.getCurrentlyEquippedWeaponGraphicHandlers.Count > 0)
        {
            foreach (WeaponGraphicHandler graphicHandler in characterHandler.getCurrentlyEquippedWeaponGraphicHandlers)
            {
                var meshRenderers = graphicHandler.GetComponentsInChildren<MeshRenderer>(true);
                var skinnedMeshRenderers = graphicHandler.GetComponentsInChildren<SkinnedMeshRenderer>(true);

                foreach (var meshRenderer in meshRenderers)
                {
                    // Renderers tagged this way get no enchant.
                    if (meshRenderer.CompareTag("Dont Enchant Effect"))
                    {
                        continue;
                    }

                    var spawnedEnchant = Instantiate(modifierEffect.getWeaponEnchantPrefab, graphicHandler.transform);
                    ParticleSystem[] particleSystems = spawnedEnchant.GetComponentsInChildren<ParticleSystem>();
                    foreach (var particleSystem in particleSystems)
                    {
                        var shapeModule = particleSystem.shape;

                        shapeModule.shapeType = ParticleSystemShapeType.MeshRenderer;
                        shapeModule.meshRenderer = meshRenderer;

                        // A tag on the spawned prefab root opts it out of size compensation.
                        if (!spawnedEnchant.CompareTag("Dont Modify Effect"))
                        {
                            var mainModule = particleSystem.main;
                            // Sizes are divided by the renderer's local scale magnitude, e.g.
                            // scale (1,1,1) has magnitude ≈1.732 and gives sizes × ≈0.577. Only
                            // the constant min and max of each curve are changed.
                            float necessaryScaling = 1 / meshRenderer.transform.localScale.magnitude;

                            var currentSize = mainModule.startSize;
                            currentSize.constantMin *= necessaryScaling;
                            currentSize.constantMax *= necessaryScaling;

                            mainModule.startSize = currentSize;

                            currentSize = mainModule.startSizeX;
                            currentSize.constantMin *= necessaryScaling;
                            currentSize.constantMax *= necessaryScaling;

                            mainModule.startSizeX = currentSize;

                            currentSize = mainModule.startSizeY;
                            currentSize.constantMin *= necessaryScaling;
                            currentSize.constantMax *= necessaryScaling;

                            mainModule.startSizeY = currentSize;

                            currentSize = mainModule.startSizeZ;
                            currentSize.constantMin *= necessaryScaling;
                            currentSize.constantMax *= necessaryScaling;

                            mainModule.startSizeZ = currentSize;
                        }

                        particleSystem.Play();
                    }


                    // Stored so RemoveTimedModifier can stop and destroy it.
                    modifierEffect.ownedGraphics.Add(spawnedEnchant);
                }

                // Same as above for skinned renderers, using the skinned shape type.
                foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
                {
                    if (skinnedMeshRenderer.CompareTag("Dont Enchant Effect"))
                    {
                        continue;
                    }

                    var spawnedEnchant = Instantiate(modifierEffect.getWeaponEnchantPrefab, graphicHandler.transform);
                    ParticleSystem[] particleSystems = spawnedEnchant.GetComponentsInChildren<ParticleSystem>();
                    foreach (var particleSystem in particleSystems)
                    {
                        var shapeModule = particleSystem.shape;

                        shapeModule.shapeType = ParticleSystemShapeType.SkinnedMeshRenderer;
                        shapeModule.skinnedMeshRenderer = skinnedMeshRenderer;

                        if (!spawnedEnchant.CompareTag("Dont Modify Effect"))
                        {
                            var mainModule = particleSystem.main;
                            float necessaryScaling = 1 / skinnedMeshRenderer.transform.localScale.magnitude;

                            var currentSize = mainModule.startSize;
                            currentSize.constantMin *= necessaryScaling;
                            currentSize.constantMax *= necessaryScaling;

                            mainModule.startSize = currentSize;

                            currentSize = mainModule.startSizeX;
                            currentSize.constantMin *= necessaryScaling;
                            currentSize.constantMax *= necessaryScaling;

                            mainModule.startSizeX = currentSize;

                            currentSize = mainModule.startSizeY;
                            currentSize.constantMin *= necessaryScaling;
                            currentSize.constantMax *= necessaryScaling;

                            mainModule.startSizeY = currentSize;

                            currentSize = mainModule.startSizeZ;
                            currentSize.constantMin *= necessaryScaling;
                            currentSize.constantMax *= necessaryScaling;

                            mainModule.startSizeZ = currentSize;
                        }


                        particleSystem.Play();
                    }

                    modifierEffect.ownedGraphics.Add(spawnedEnchant);
                }
            }
        }
    }

    public void RemoveTimedModifier(Profile_ModifierEffect timedModifier)
	{
		// An instance not in the list, such as the source asset itself, falls back to an active
		// copy whose name contains its name; Unity names instantiated copies with a "(Clone)"
		// suffix. With several matches, the last one found is used.
		if (!activeTimedModifiers.Contains(timedModifier))
        {
			bool foundAlternative = false;

			foreach(Profile_ModifierEffect profile in activeTimedModifiers)
            {
				if(profile.name.Contains(timedModifier.name))
                {
					foundAlternative = true;
					timedModifier = profile;
				}
            }
			if(!foundAlternative)
            {
				return;
			}
		}

		if (timedModifier.getModifiedStats.Count > 0)
		{
			foreach (KeyValuePair<ModifierStatType, float> values in timedModifier.getModifiedStats)
			{
				// Subtracts each stat times the current stack count, undoing what apply and
				// stacking added.
				ChangeModifierStat(values.Key, -values.Value * timedModifier.getStacksCount);
			}
		}

        ProcessScriptedModifiers(timedModifier, false);
        timedModifier.ProcessExitConditions(this, false);

        foreach (var effect in timedModifier.ownedGraphics)
        {
            if(effect == null)
            {
                continue;
            }

			// Reparenting keeps the effect alive if the character object goes away; its particles
			// stop, its animator plays "Stop", and it is destroyed 5 seconds later.
			effect.transform.parent = EffectHandler.instance.transform;
            var particleSystem = effect.GetComponentInChildren<ParticleSystem>();
            if(particleSystem != null)
            {
                particleSystem.Stop();
            }

			var animator = effect.GetComponentInChildren<Animator>();

			if(animator != null)
            {
                animator.Play("Stop");
            }

			GameObject.Destroy(effect, 5);
        }

		activeTimedModifiers.Remove(timedModifier);

		delegate_timedModifierEffectRemoved?.Invoke(timedModifier);

		// Destroys the instantiated copy after listeners have seen it.
		GameObject.Destroy(timedModifier);
	}

	public bool HasTimedModifier(Profile_ModifierEffect timedModifier)
	{
		if (activeTimedModifiers.Count == 0)
		{
			return false;
		}

		foreach(Profile_ModifierEffect effect in activeTimedModifiers)
		{
			// Name substring matching also counts any modifier whose name merely contains the
			// given one.
			if(effect.name.Contains(timedModifier.name))
            {
				return true;
            }
		}

		return false;
	}

	public int TimedModifierStacksCount(Profile_ModifierEffect timedModifier)
	{
		if (activeTimedModifiers.Count == 0)
		{
			return 0;
		}

		foreach (Profile_ModifierEffect effect in activeTimedModifiers)
		{
			if (effect.name.Contains(timedModifier.name))
			{
				// Returns the stacks of the first name match only.
				return effect.getStacksCount;
			}
		}

		return 0;
	}

	/// <summary>
	/// Scratch dictionary shared across calls to ApplyTimedModifier and cleared at the end of each
	/// one.
	/// </summary>
	Dictionary<ModifierStatType, float> temp_toModifiy = new Dictionary<ModifierStatType, float>();
}
