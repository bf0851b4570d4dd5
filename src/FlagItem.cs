/*
 * One selectable flag in the flag chooser. Its sprite is named by FlagCode and is drawn full white
 * when selected or faded otherwise, and clicks are passed to the parent panel.
 */
using System;
using UnityEngine;


public class FlagItem : MonoBehaviour {
    public UISprite TheFlag;
    public string FlagCode;
    public string FlagDescription;
    public int Index;
    /// <summary>
    /// Calculate from flags table
    /// </summary>
    public bool IsSelected { get; private set; }

    /// <summary>
    /// Reference
    /// </summary>
    public FlagsChoosePanel ParentPanel;
    /// <summary>
    /// An alpha of 90/255, about 35% opacity, is used for unselected flags.
    /// </summary>
    Color FadeColor = new Color(1, 1, 1, 90f / 255f);

    void OnClick() {
        this.ParentPanel.OnFlagClick(this);
        if(Constants.SOUND) Sounds.Instance.Button.Play();
    }

    public void SetSelect(bool select) {
        this.IsSelected = select;
        if(select) {
            this.TheFlag.color = Color.white;
        } else {
            this.TheFlag.color = this.FadeColor;
        }
    }


    public void UpdateField(){
        this.TheFlag.spriteName = this.FlagCode;
    }

    

}
