/// <summary>
/// Hero whose rescue calls GameManager's SailorRescued, passing itself along as the rescued one.
/// </summary>
public class SeamanModel : HeroModel {
	public override void OnRescue() {
		GameManager.Instance.SailorRescued(this);
	}
}
