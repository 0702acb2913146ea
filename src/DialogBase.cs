/*
 * Base popup that scales a frame in with an elastic tween and shrinks it out before deactivating.
 * A three-state flag lets Show interrupt a dismissal in progress. Ok disables its button, runs the
 * stored callback once, and dismisses.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DialogBase : MonoBehaviour
{
	public delegate void OnOk();

	enum State
	{
		Dismissed,
		Dismissing,
		Visible
	}

	public Transform frame;
	public Button okBtn;
	protected OnOk onOk;
	State state;

	public void Show(OnOk onOk)
	{
		Show();
		this.onOk = onOk;
		okBtn.interactable = true;
	}

	public void Show()
	{
		if (!IsVisible())
		{
			// Reopening during the shrink kills that tween and grows from the current scale
			// instead of jumping to 0.6.
			if (state == State.Dismissing)
			{
				frame.DOKill();
			}
			else
			{
				frame.localScale = Vector3.one * 0.6f;
			}

			state = State.Visible;
			gameObject.SetActive(true);

			frame.DOScale(1f, 0.4f).SetEase(Ease.OutElastic);
		}
	}

	public virtual void Dismiss()
	{
		if (!IsVisible())
		{
			return;
		}

		state = State.Dismissing;

		frame.DOKill();
		frame.DOScale(0f, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
		{
			// Deactivates only if no Show has reopened the dialog while the shrink was running.
			if (state == State.Dismissing)
			{
				state = State.Dismissed;
				gameObject.SetActive(false);
			}
		});
		// The callback is dropped at once, so an Ok during the shrink animation cannot run it.
		onOk = null;
	}

	public bool IsVisible()
	{
		return (state != State.Dismissed && state != State.Dismissing);
	}

	public void Ok()
	{
		if (okBtn.interactable)
		{
			okBtn.interactable = false;
			if (onOk != null)
			{
				onOk();
			}

			Dismiss();
		}
	}
}
