using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Shows only the top dialog of the stack; older ones stay hidden until everything above them is
/// destroyed.
/// </summary>
public class DialogManager : MonoBehaviour {
    protected Stack<BaseDialog> _dialogStack;
    
    protected static DialogManager _instance;
    
    // Initial setup
    public DialogManager(){
        // The stack is built in the constructor so it exists before Awake runs on the instantiated
        // prefab.
        _dialogStack = new Stack<BaseDialog>();
    }
    
    // Each LevelController will have only one DialogManager
    public static DialogManager Instance {
        get {
            if (_instance == null){
                // Made on first access from the prefab; a destroyed instance compares equal to
                // null and is recreated.
                _instance = (Instantiate(PrefabManager.Instance.DialogManager) as GameObject).GetComponent<DialogManager>();
            }
            return _instance;
        }
    }
    
    // Add dialog method.
    // Adds dialog to the stack and displays it, while hiding any other dialogs in the stack (if applicable)
    public void AddDialog(BaseDialog dialog){
        StartCoroutine(StartAddDialog(dialog));
    }
    
    // Dismisses the current dialog
    public void DismissCurrentDialog(bool destroy = false){
        StartCoroutine(StartDismissCurrentDialog(destroy));
    }
    
    public bool HasDialogs(){
        return (_dialogStack.Count > 0);
    }
    
    // Called to actually animate the removal of the dialog
    public IEnumerator StartDismissDialog(BaseDialog dialog, bool destroy = false){
        // A second dismiss started while one is already running is ignored.
        if(dialog.IsDismissing) yield break;
        
        dialog.IsDismissing = true;
        yield return StartCoroutine(dialog.StartHide(false));
        dialog.OnDismissed();
        dialog.IsDismissing = false;
        
        // Take the dismissed dialog off the stack and destroy it. A dialog added during the
        // animation lies above it and shows itself.
        if(destroy){
            bool wasTop = _dialogStack.Peek() == dialog;
            _dialogStack = new Stack<BaseDialog>(_dialogStack.Where(d => d != dialog).Reverse());
            Destroy(dialog.gameObject);
            
            // If theres another dialog on the stack, restore it
            if(wasTop && _dialogStack.Count > 0) {
                yield return StartCoroutine(_dialogStack.Peek().StartShow());
            }
        }
    }
    
    public IEnumerator StartDismissCurrentDialog(bool destroy = false){
        // Peek throws if the stack is empty, so check HasDialogs first.
        BaseDialog topDialog = _dialogStack.Peek();
        yield return StartCoroutine(StartDismissDialog(topDialog, destroy));
    }
        
    public IEnumerator StartAddDialog(BaseDialog dialog){
        // Push the dialog onto the stack and initialize it as inactive
        dialog.gameObject.SetActive(false);
        
        // Peek the top element
        BaseDialog currentDialog = null;
        if(_dialogStack.Count > 0){
            currentDialog = _dialogStack.Peek();
        }
        // Pushing before any yield lets a dialog added during this animation see itself as the new
        // top.
        _dialogStack.Push(dialog);
        
        // First pop if necessary
        if(currentDialog != null) {
            // Only animate the dialog if it's done loading
            if(currentDialog.IsFinishedLoading) {
                yield return StartCoroutine(StartDismissDialog(currentDialog));
            } else {
                // Otherwise, when it's done loading, it will recognize that it's no longer the current dialog and will fade
                currentDialog.Interrupt();
            }
        }
        
        // Stop if another dialog was pushed on top in the meantime
        if(_dialogStack.Peek() != dialog) {
            yield break;
        }
        
        // Then push
        dialog.gameObject.SetActive(true);
        yield return StartCoroutine(dialog.StartShow());
    }
}
