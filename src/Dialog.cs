/*
 * Shows a popup dialog in one of four forms: a typewriter-style message, a text prompt, a single
 * OK or Retry button, or an OK/Cancel confirmation. Each form opens the base dialog, stops any
 * typing still running, sets which controls are shown, and stores its callbacks. The button
 * handlers run their callback once and dismiss, and Dismiss clears every callback.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Dialog : DialogBase
{
	public delegate void OnInputOk(string text);

	enum Phase
	{
		Idle,
		Typing,
		Input,
		Retry
	}

	public Text txt;
	public InputField inputField;
	public Button inputOkBtn;
	public Button retryBtn;
	public Button cancelBtn;
	Phase phase;
	/// <summary>
	/// Number of characters of msg shown so far by Type.
	/// </summary>
	int typeLen;
	string msg;
	OnInputOk onInputOk;
	OnOk onCancel;
	bool inputEmptyValid;

	public void Show(string msg)
	{
		Show();
		// A message still being typed would overwrite the new text and reset the phase.
		StopAllCoroutines();

		txt.alignment = TextAnchor.UpperLeft;
		inputField.gameObject.SetActive(false);
		inputOkBtn.gameObject.SetActive(false);
		okBtn.gameObject.SetActive(false);
		retryBtn.gameObject.SetActive(false);
		cancelBtn.gameObject.SetActive(false);

		this.msg = msg;
		phase = Phase.Typing;
		typeLen = 0;
		// Typing runs as a coroutine; IsIdle can cut it short and show the whole text at once.
		StartCoroutine(Type());
	}

	public void Show(string msg, string text, OnInputOk onInputOk, bool emptyValid = false)
	{
		Show();
		StopAllCoroutines();

		txt.alignment = TextAnchor.UpperLeft;
		inputField.gameObject.SetActive(true);
		inputOkBtn.gameObject.SetActive(true);
		okBtn.gameObject.SetActive(false);
		retryBtn.gameObject.SetActive(false);
		cancelBtn.gameObject.SetActive(false);

		phase = Phase.Input;
		txt.text = msg;
		inputField.text = text;
		this.onInputOk = onInputOk;
		inputEmptyValid = emptyValid;
		// Sets the OK button's state for the initial text before the user types anything.
		OnInputValueChanged();
	}

	public void Show(string msg, OnOk onOk, bool retry = false)
	{
		Show();
		StopAllCoroutines();

		txt.alignment = TextAnchor.MiddleCenter;
		// Moves OK back to the retry slot, because the confirm form shifts it elsewhere.
		okBtn.transform.localPosition = retryBtn.transform.localPosition;
		inputField.gameObject.SetActive(false);
		inputOkBtn.gameObject.SetActive(false);
		okBtn.gameObject.SetActive(!retry);
		retryBtn.gameObject.SetActive(retry);
		cancelBtn.gameObject.SetActive(false);
		okBtn.GetComponent<Image>().color = Color.white;

		phase = Phase.Retry;
		txt.text = msg;
		this.onOk = onOk;
		retryBtn.interactable = true;
		okBtn.interactable = true;
	}

	public void Show(string msg, OnOk onOk, OnOk onCancel, bool destructive = false)
	{
		Show();
		StopAllCoroutines();

		txt.alignment = TextAnchor.MiddleCenter;
		Vector3 pos = cancelBtn.transform.localPosition;
		// OK mirrors Cancel across the centre, e.g. Cancel at x = 120 puts OK at x = -120.
		pos.x = -pos.x;
		okBtn.transform.localPosition = pos;
		inputField.gameObject.SetActive(false);
		inputOkBtn.gameObject.SetActive(false);
		okBtn.gameObject.SetActive(true);
		retryBtn.gameObject.SetActive(false);
		cancelBtn.gameObject.SetActive(true);
		okBtn.GetComponent<Image>().color = (destructive ? Color.red : Color.white);

		// Both button forms use the Retry phase, so IsIdle reports false for them.
		phase = Phase.Retry;
		txt.text = msg;
		this.onOk = onOk;
		this.onCancel = onCancel;
		cancelBtn.interactable = true;
		okBtn.interactable = true;
	}

	public override void Dismiss()
	{
		// Finishes any typing so the full message stays visible during the closing animation.
		IsIdle();
		base.Dismiss();
		onInputOk = null;
		onOk = null;
		onCancel = null;
	}

	/// <summary>
	/// The first call during typing shows the full text and returns false, so a tap can skip the
	/// animation; a later call returns true.
	/// </summary>
	public bool IsIdle()
	{
		if (phase == Phase.Typing)
		{
			StopAllCoroutines();
			txt.text = msg;
			phase = Phase.Idle;

			return false;
		}

		return (phase == Phase.Idle);
	}

	IEnumerator Type()
	{
		// The pre-increment shows one more character every 0.05 s, e.g. "Hi" shows "H", then "Hi",
		// then goes Idle.
		while (++typeLen <= msg.Length)
		{
			txt.text = msg.Substring(0, typeLen);
			yield return new WaitForSeconds(0.05f);
		}

		phase = Phase.Idle;
	}

	public void InputOk()
	{
		if (inputOkBtn.interactable)
		{
			// The button is disabled before the callback runs, so repeated clicks during the
			// closing animation cannot fire it twice.
			inputOkBtn.interactable = false;
			if (onInputOk != null)
			{
				onInputOk.Invoke(inputField.text);
			}

			Dismiss();
		}
	}

	public void Retry()
	{
		if (retryBtn.interactable)
		{
			retryBtn.interactable = false;
			// Retry runs the same onOk callback that the OK button would.
			if (onOk != null)
			{
				onOk();
			}

			Dismiss();
		}
	}

	public void Cancel()
	{
		if (cancelBtn.interactable)
		{
			cancelBtn.interactable = false;
			if (onCancel != null)
			{
				onCancel();
			}

			Dismiss();
		}
	}

	public void OnInputValueChanged()
	{
		// Text made only of whitespace counts as empty unless empty input was allowed.
		inputOkBtn.interactable = inputEmptyValid || inputField.text.Trim().Length > 0;
	}
}
