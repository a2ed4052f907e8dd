public enum PotionRarity {
	Common,
	Rare,
	Epic
}

/// <summary>
/// A potion used once on a hero; a used potion has no health left, so it stays greyed.
/// </summary>
public class PotionModel : UnitModel {
	public PotionRarity Rarity;
	public int HealAmount;
	public int MaxHealthAmount;
	public int AttackAmount;
	public bool IsUsed;

	public PotionModel() {
		UnitType = UnitTypeEnum.Potion;
		Health = 1;
		MaxHealth = 1;
	}

	public override void OnTap() {
		if (!IsUsed) {
			GameManager.Instance.PotionTapped(this);
		}
	}

	public void UseOn(HeroModel hero) {
		hero.ModifyMaxHp(MaxHealthAmount);
		hero.Heal(HealAmount);
		hero.ModifyAttack(AttackAmount);
		IsUsed = true;
		Health = 0;
	}
}
