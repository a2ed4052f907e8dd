/*
 * Base model for anything a tile holds, shared by heroes, monsters, potions and props. Damage,
 * healing and max-health changes clamp health and call the virtual hooks that subclasses override.
 * ToJson and InitWithJson round-trip the public fields by reflection.
 */
using UnityEngine;
using SimpleJSON;
using System;
using System.Reflection;

public enum UnitTypeEnum {
	Hero,
	Monster,
	Potion,
	Prop
}

/// <summary>
/// The content of a tile. Every public field of a basic type is saved by ToJson and restored by
/// InitWithJson under its own name, which is also how data entries fill a template.
/// </summary>
public class UnitModel {
	public string Key;
	public string Id;
	public string Name;
	public string SpriteName;
	public string AnimationName;
	public UnitTypeEnum UnitType;
	public int Health;
	public int MaxHealth;
	public int Attack;
	public int[] Pattern;
	public GameObject EffectsPrefab;

	public UnitModel() {
		// Each instance gets a fresh 32-hex-digit id; InitWithJson replaces it when the data
		// carries an Id.
		Id = Guid.NewGuid().ToString("N");
	}

	public UnitModel Copy() {
		// MemberwiseClone is shallow, so the copy shares the Pattern array and EffectsPrefab with
		// its source; only the Id is renewed.
		UnitModel copy = (UnitModel)MemberwiseClone();
		copy.Id = Guid.NewGuid().ToString("N");
		return copy;
	}

	public void ModifyEffectsObject(GameObject obj) {
	}

	public virtual void OnReveal() {
		GameManager.Instance.UnitRevealed(this);
	}

	public virtual void OnTap() {
	}

	public virtual void OnTileExplored() {
	}

	public virtual int GetDamage(UnitModel defender) {
		// The result is Attack, plus the global modifier, plus the subclass bonus, floored at 0.
		// For example, attack 2 with modifier -3 and bonus 0 gives 0.
		return Mathf.Max(0, Attack + GameManager.Instance.GlobalAttackModifierFor(this) + BonusDamage());
	}

	protected virtual int BonusDamage() {
		return 0;
	}

	public void TakeDamage(UnitModel attacker, int amount) {
		// A dead unit ignores further damage, so OnDeath fires only once, on the hit that takes
		// health to 0.
		if (Health <= 0) {
			return;
		}
		Health = Mathf.Max(0, Health - amount);
		// OnDamaged runs before the death check, including on the killing blow.
		OnDamaged();
		if (Health <= 0) {
			OnDeath(attacker);
		}
	}

	protected virtual void OnDamaged() {
	}

	protected virtual void OnDeath(UnitModel killer) {
	}

	public void Heal(int amount) {
		// Health is capped at MaxHealth. A negative amount lowers health with no death check.
		Health = Mathf.Min(Health + amount, MaxHealth);
	}

	public void HealToFull() {
		Health = MaxHealth;
	}

	public void AdjustMaxHp(int amount) {
		ModifyMaxHp(amount);
	}

	public void ModifyMaxHp(int amount) {
		// Lowering max health below current health lowers health too, and a living unit pushed to
		// 0 dies with no killer. For example, health 3 and max 3 with a change of -3 gives health
		// 0 and calls OnDeath(null).
		bool wasAlive = Health > 0;
		MaxHealth += amount;
		Health = Mathf.Min(Health, MaxHealth);
		if (wasAlive && Health <= 0) {
			OnDeath(null);
		}
	}

	public void ModifyAttack(int amount) {
		Attack += amount;
	}

	public JSONNode ToJson() {
		JSONNode json = JSONNode.Parse("{}");
		// Only int arrays, ints, bools, strings and enums are written. GameObject fields and null
		// strings are skipped, because the is checks fail on them.
		foreach (FieldInfo field in GetType().GetFields()) {
			object value = field.GetValue(this);
			if (value is int[]) {
				int[] values = (int[])value;
				for (int i = 0; i < values.Length; i++) {
					json[field.Name][i].AsInt = values[i];
				}
			} else if (value is int) {
				json[field.Name].AsInt = (int)value;
			} else if (value is bool) {
				json[field.Name].AsBool = (bool)value;
			} else if (value is string || value is Enum) {
				// Enums are saved by member name.
				json[field.Name] = value.ToString();
			}
		}
		return json;
	}

	public void InitWithJson(JSONNode json) {
		foreach (FieldInfo field in GetType().GetFields()) {
			JSONNode node = json[field.Name];
			Type type = field.FieldType;
			if (type == typeof(int[])) {
				// An empty or missing array leaves the field's current value in place.
				if (node.Count > 0) {
					int[] values = new int[node.Count];
					for (int i = 0; i < values.Length; i++) {
						values[i] = node[i].AsInt;
					}
					field.SetValue(this, values);
				}
				continue;
			}
			string text = node;
			// Missing or empty entries leave the field as it is, so a data entry lists only the
			// fields it sets.
			if (string.IsNullOrEmpty(text)) {
				continue;
			}
			if (type == typeof(string)) {
				field.SetValue(this, text);
			} else if (type == typeof(int)) {
				field.SetValue(this, node.AsInt);
			} else if (type == typeof(bool)) {
				field.SetValue(this, node.AsBool);
			} else if (type.IsEnum) {
				// Enum names are matched ignoring case.
				field.SetValue(this, Enum.Parse(type, text, true));
			}
		}
	}
}
