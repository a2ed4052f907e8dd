using System;
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// A dialog either lives on the DialogManager's stack or, when its Start calls ShowItself, shows
/// and closes on its own.
/// </summary>
public class BaseDialog : MonoBehaviour {
	public event EventHandler<EventArgs> Exiting;
	public bool IsFinishedLoading { get; private set; }
	public bool IsDismissing;

	bool _showsItself;
	bool _isInterrupted;

	public IEnumerator StartShow() {
		IsFinishedLoading = false;
		_isInterrupted = false;
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		HOTween.To(transform, 0.2f, new TweenParms().Prop("localScale", Vector3.one));
		yield return new WaitForSeconds(0.2f);
		transform.localScale = Vector3.one;
		IsFinishedLoading = true;
		// Covered by a newer dialog while growing in: hide now that loading is done.
		if (_isInterrupted) {
			yield return StartCoroutine(StartHide(false));
		}
	}

	/// <summary>
	/// Shrinks the dialog away, then destroys it or, to be shown again later, deactivates it.
	/// </summary>
	public IEnumerator StartHide(bool destroy) {
		HOTween.To(transform, 0.2f, new TweenParms().Prop("localScale", Vector3.zero));
		yield return new WaitForSeconds(0.2f);
		if (destroy) {
			OnDismissed();
			Destroy(gameObject);
		} else {
			gameObject.SetActive(false);
		}
	}

	public void Interrupt() {
		_isInterrupted = true;
	}

	public virtual void OnDismissed() {
		if (Exiting != null) {
			Exiting(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// A stacked dialog leaves through the DialogManager, as its top dialog; one that shows itself
	/// hides and is destroyed.
	/// </summary>
	public void Dismiss(bool destroy = true) {
		if (IsDismissing) {
			return;
		}
		if (_showsItself) {
			IsDismissing = true;
			StartCoroutine(StartHide(true));
		} else {
			DialogManager.Instance.DismissCurrentDialog(destroy);
		}
	}

	protected void ShowItself(float closeAfter = 0f) {
		_showsItself = true;
		StartCoroutine(StartShowItself(closeAfter));
	}

	IEnumerator StartShowItself(float closeAfter) {
		yield return StartCoroutine(StartShow());
		if (closeAfter > 0f) {
			yield return new WaitForSeconds(closeAfter);
			Dismiss();
		}
	}
}
