/*
 * Lets the user pick a flag for the profile from a list built from the FlagData text resource.
 * Init starts a coroutine that creates one FlagItem per line, yields a frame after every tenth
 * item and fills a code-to-index map. Selections requested before the list is complete are stored
 * and applied when building ends. Clicking a flag only moves the highlight; OkClick reports the
 * flag's code and description to the profile, and Hide also refreshes the profile's scroll view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class FlagsChoosePanel : MonoBehaviour {
    /// <summary>
    /// Reference
    /// </summary>
    public PanelProfile Profile;
    public UIScrollView ScrollView;
    public UIScrollBar ScrollBar;
    public UITable Table;
    public GameObject FlagItemPrefab;
    private FlagItem currentItem;
    private FlagItem[] Items;
    private int selectedIndex = -1;
    private string selectedCode;
    private Dictionary<string, int> codeToIndexMap = new Dictionary<string, int>();

    
    public int SceneWidth = 720;

    private static string[] separators = new string[] { "\n", "\r\n" };
    private System.Collections.IEnumerator  init() {
        if(this.Table.transform.childCount == 0) {
            // When the screen width differs from SceneWidth, the prefab is scaled by their ratio
            // before any child is created; for example, 720/1080 gives about 0.667.
            if(Root.GetDimension().width != this.SceneWidth) {
                float rate = (float)this.SceneWidth / Root.GetDimension().width;
                this.FlagItemPrefab.transform.localScale = new Vector3(rate, rate, 1);
            }
            TextAsset flags = (TextAsset)Resources.Load("FlagData");
            string[] items = flags.text.Split(separators, System.StringSplitOptions.None);
            int NumberOfFlags = items.Length;

            this.Items = new FlagItem[NumberOfFlags];
            for(int i = 0, n=NumberOfFlags; i < n; i++) {
                string flag = items[i].Trim();
                GameObject go = NGUITools.AddChild(this.Table.gameObject, this.FlagItemPrefab);
                FlagItem fi = go.GetComponent<FlagItem>();
                fi.Index = i;
                fi.ParentPanel = this;
                // The first line always becomes the "empty" placeholder whatever its text. Every
                // other line needs at least two characters: the first two, lowercased, form the
                // code and the rest form the description, so "FRFrance" gives "fr" and "France".
                fi.FlagCode = i == 0 ? "empty" : flag.Substring(0, 2).ToLower();
                fi.FlagDescription = i == 0 ? "No info" : flag.Substring(2);
                fi.UpdateField();
                this.Items[i] = fi;
                // A duplicate code overwrites the earlier index, so lookups find the last matching
                // item.
                this.codeToIndexMap[fi.FlagCode] = i;

                // Yielding at i = 0, 10, 20 and so on spreads the creation over several frames.
                if(i % 10 == 0) {
					yield return 0;
                }
			}
            // A stored code takes precedence over a stored index.
            if(selectedCode != null)
            this.SetSelected(selectedCode);
            else if(selectedIndex != -1)
        	this.SetSelected(selectedIndex);
        }
		
		// One more frame passes before the table is laid out and the scroll is reset.
		yield return 0;
			
        this.Table.Reposition();
        this.ScrollView.ResetPosition();
    }
    
    public void Show() {
        this.gameObject.SetActive(true);
    }

    public void Init() {
        
        if(this.Table.transform.childCount == 0) {
            Root.RootStartCoroutine(this.init());
        }
        
    }

    public void SetSelected(int index) {
        if(this.currentItem != null) this.currentItem.SetSelect(false);
        // Before init has built every item, the index is only stored for init to apply; the index
        // is not range-checked later.
        if(this.Items == null || this.Items.Length == 0 || this.Items[this.Items.Length - 1] == null) {
            this.selectedIndex = index;
            return;
        }
        this.currentItem = this.Items[index];
        this.currentItem.SetSelect(true);
        Root.RootStartCoroutine(this.centerItem(index));
    }

    private System.Collections.IEnumerator centerItem(int index){
         yield return 0;
         yield return 0;
         // The two frames give the table time to settle; the scroll value is index divided by
         // count, so item 50 of 200 gives 0.25.
         this.ScrollBar.value = (float)index/ this.Items.Length;
    }

    public void SetSelected(string code) {
        // Before init has mapped every code, the code is stored for init to apply.
        if(this.Items == null || this.Items[this.Items.Length - 1] == null) {
            this.selectedCode = code;
            return;
        }
        // An unknown code selects index 0, the placeholder entry.
        int selectedIndex = 0;
        if(this.codeToIndexMap.ContainsKey(code)) {
            selectedIndex = this.codeToIndexMap[code];
        }
        this.SetSelected(selectedIndex);
    }

    public FlagItem GetItem(string code) {
        if( this.codeToIndexMap.ContainsKey(code) ) {
            return this.Items[this.codeToIndexMap[code]];
        }
        // Returns null for an unknown code, including any code looked up before init has mapped
        // it.
        return null;
    }
    
    /// <summary>
    /// Closes the panel without refreshing the profile and drops the highlight.
    /// </summary>
    public void ForceHide(){
        this.gameObject.SetActive(false);
        if(this.currentItem != null) {
            this.currentItem.SetSelect(false);
            this.currentItem = null;
        }
    }

	public void Hide() { 
        this.ForceHide();
        this.Profile.RefreshProfileScrollView();
    }

    public void OnFlagClick(FlagItem flag) {
        if(this.currentItem != null) {
            this.currentItem.SetSelect(false);
        }
        // The item is looked up by its Index, which init set to its position in Items.
        this.currentItem = this.Items[flag.Index];
        this.currentItem.SetSelect(true);
    }

    public void OkClick() {
        if(this.currentItem != null) {
            // With nothing highlighted, no choice is reported, but the panel still closes.
            this.Profile.OnChooseFlag(this.currentItem.FlagCode, this.currentItem.FlagDescription);
        }
        this.Hide();
    }


}
