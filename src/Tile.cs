/*
 * Drives one board tile: fog, shadow, an optional decoration and a hidden unit sprite bound to a
 * UnitModel. Start hooks the tk2d click event to Tapped, whose first call reveals the tile and
 * whose later calls pass to the model's OnTap. RevealIfNotRevealed and UpdateUi both clear fog and
 * shadow; UpdateUi also redraws the unit from the model, dims it when dead, and hides it for
 * rescued heroes or exhausted tents.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ExtensionMethods;

public class Tile : MonoBehaviour {
    HighlightButton _button;
    tk2dUIItem _uiItem;
    public GameObject Fog;
    public GameObject Unit;
    public GameObject Doodad;
    public UnitModel Model;
    public bool IsRevealed;
    public GameObject Shadow;
	// Use this for initialization
    void Awake(){
        IsRevealed = false;
        Unit.SetActive(false);
    }
	void Start () {
        _button = gameObject.GetComponent<HighlightButton>();
        _uiItem = gameObject.GetComponent<tk2dUIItem>();
        _uiItem.OnClickUIItem += this.Handle_uiItemOnClickUIItem;
        gameObject.GetComponent<HighlightButton>().SetIsEnabled(true);
        UpdateUi();
	}
    public void ChooseFromTileSprites(List<String> spriteNames){
        // Random.Range with ints excludes its upper bound, so every name can be picked; an empty
        // list makes the lookup throw.
        int index = UnityEngine.Random.Range(0, spriteNames.Count);
        String spriteToUse = spriteNames[index];
        Fog.GetComponent<tk2dBaseSprite>().SwitchSprite(spriteToUse);
    }
    public void SetupWithDoodadSpriteNames(List<String> spriteNames){
        int percentChance = UnityEngine.Random.Range(0, 100);
        // Range(0, 100) yields 0 to 99, so only values 81 to 99 show a doodad: a 19 in 100 chance.
        if(percentChance > 80) {
            Doodad.GetComponent<tk2dSprite>().SwitchSprite(spriteNames[UnityEngine.Random.Range(0, spriteNames.Count)]);
        } else {
            Doodad.SetActive(false);
        }
    }
    void Handle_uiItemOnClickUIItem (tk2dUIItem obj){
        Tapped();
    }
    public void RevealIfNotRevealed(){
        if(!IsRevealed) {
            if(Model != null) {
                Unit.SetActive(true);
                Unit.PlayAnimation(Model.AnimationName);
                Model.OnReveal();
            }
            IsRevealed = true;
            // Sits inside the IsRevealed guard, so GameManager is told once per reveal and repeat
            // calls return without notifying it.
            GameManager.Instance.TileRevealed();
            // _button is set in Start, so a reveal before Start skips restoring the tile's
            // full-white tint.
            if(_button != null) {
                gameObject.GetComponent<tk2dBaseSprite>().color = new Color(1, 1, 1, 1);
            }
            Shadow.SetActive(false);
            Fog.SetActive(false);
        }
    }
    public void UnitDied(){
        Unit.GetComponent<tk2dSpriteAnimator>().Stop();
        Unit.GetComponent<tk2dSprite>().color = new Color(0.3f, 0.3f, 0.3f, 1);
    }
    public void Tapped () {
        if (!IsRevealed){
            RevealIfNotRevealed();
        } else {
            if(Model != null) {
                Model.OnTap();
            }
        }
    }
    public void SetModel(UnitModel model){
        Model = model;
        UpdateUi();
    }
    public void UpdateUi(){
        if(Model != null && Unit != null) {
            Unit.gameObject.GetComponent<tk2dSprite>().SwitchSprite(Model.SpriteName);
        }
        // A model at zero or negative health stops the unit animation and greys the sprite to 30
        // percent brightness.
        if(Model != null && Model.Health <= 0) {
            UnitDied();
        }
        if(IsRevealed) {
            Shadow.SetActive(false);
            Fog.SetActive(false);
            if (Model != null)
            {
                Unit.SetActive(true);
                // A dead unit stays still, as UnitDied left it.
                if(Model.Health > 0) {
                    Unit.PlayAnimation(Model.AnimationName);
                }
                // Rescued heroes and spent tents stay hidden even on a revealed tile; this check has
                // to come after the animation call that reactivates the unit.
                if((Model is HeroModel && (Model as HeroModel).IsRescued) || (Model is TentModel && (Model as TentModel).IsExhausted)) {
                    Unit.SetActive(false);
                    print("i'm rescued");
                }
            }            
        }
    }
	// Update is called once per frame
	void Update () {
	}
}
