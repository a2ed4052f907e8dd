using System.Collections;
using ExtensionMethods;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The leader against one monster. Each tap on attack plays one exchange; the fight ends when the
/// monster falls, or when the last hero does (GameManager then dismisses the dialog).
/// </summary>
public class BattleDialog : BaseDialog {
	public tk2dSprite Background;
	public tk2dSprite HeroSprite;
	public tk2dSprite MonsterSprite;
	public tk2dTextMesh HeroText;
	public tk2dTextMesh MonsterText;
	public tk2dUIItem AttackButton;

	public bool IsLocked;

	UnitModel _hero;
	UnitModel _monster;

	void Start() {
		AttackButton.OnClick += () => {
			if (!IsLocked) {
				StartCoroutine(StartExchange());
			}
		};
		ShowItself();
	}

	public void SetParticipants(UnitModel hero, UnitModel monster) {
		_monster = monster;
		MonsterSprite.SwitchSprite(monster.SpriteName);
		UpdateHero(hero, false);
	}

	public void SetEpisode(LevelModel episode) {
		Background.SwitchSprite(episode.FieldBackgroundSpriteName);
	}

	/// <summary>
	/// Puts another hero in the fight; one that steps in for a fallen hero grows in.
	/// </summary>
	public void UpdateHero(UnitModel hero, bool replacesFallen) {
		_hero = hero;
		HeroSprite.SwitchSprite(hero.SpriteName);
		if (replacesFallen) {
			HeroSprite.transform.localScale = Vector3.zero;
			HOTween.To(HeroSprite.transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one));
		}
		UpdateUi();
	}

	/// <summary>
	/// The exchange keeps its own fighter: a hero felled elsewhere in the meantime can put another
	/// one in the dialog.
	/// </summary>
	IEnumerator StartExchange() {
		IsLocked = true;
		UnitModel hero = _hero;
		GameManager.Instance.Attack(hero, _monster);
		UpdateUi();
		yield return new WaitForSeconds(0.4f);
		if (_monster.Health > 0) {
			GameManager.Instance.Attack(_monster, hero);
			UpdateUi();
		}
		if (hero.Health <= 0 || _monster.Health <= 0) {
			GameManager.Instance.BattleAftermath(hero, _monster);
			if (_monster.Health <= 0) {
				Dismiss();
				yield break;
			}
		}
		IsLocked = false;
	}

	void UpdateUi() {
		HeroText.SetText(_hero.Name + "\nHealth " + _hero.Health + "/" + _hero.MaxHealth + "\nAttack " + _hero.Attack);
		MonsterText.SetText(_monster.Name + "\nHealth " + _monster.Health + "/" + _monster.MaxHealth + "\nAttack " + _monster.Attack);
	}

	public override void OnDismissed() {
		base.OnDismissed();
		GameManager.Instance.MovePartySpritesBack();
	}
}
