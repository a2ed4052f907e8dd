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

	public PotionModel() {
		UnitType = UnitTypeEnum.Potion;
		Health = 1;
		MaxHealth = 1;
	}

	public override void OnTap() {
		if (Health > 0) {
			GameManager.Instance.PotionTapped(this);
		}
	}

	public void UseOn(HeroModel hero) {
		hero.ModifyMaxHp(MaxHealthAmount);
		hero.Heal(HealAmount);
		hero.ModifyAttack(AttackAmount);
		Health = 0;
	}
}
