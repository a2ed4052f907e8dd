/// <summary>
/// Monster that adds only an AbilityAmount value and no behaviour of its own.
/// </summary>
public class SkeletonKingModel : MonsterModel {
	public int AbilityAmount;
}
