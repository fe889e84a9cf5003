/*
 * Starts endless DOTween loops that spin the orbit and crystal transforms around Y and float
 * crystals up and down, then removes this component while the tweens keep running. Every duration
 * in the comments below is divided by TimeScale through coef. With TimeScale 50, coef is 0.02, so
 * the 300-second main orbit turn lasts 6 seconds.
 */
using UnityEngine;
using DG.Tweening;

public class CrystalsAnimationStarter : MonoBehaviour
{
	public Transform MainOrbit;
	public Transform MainCrystalls;
	public Transform CrystallOrbit1;
	public Transform Crystall1;
	public Transform CrystallOrbit2;
	public Transform Crystall2;
	public Transform CrystallOrbit3;
	public Transform Crystall3;
	public Transform CrystallOrbit4;
	public Transform Crystall4;

	public float TimeScale = 50;
	private float coef = 1;
	private Sequence crystallSequence;

    void Start()
    {
		// coef must be set before any Make call, because MakeVerticalYoYo reads it directly.
		coef = 1/TimeScale;
		//360 degrees in 300 sec
		MakeRotation360(MainOrbit, 300*coef);

		//360 degrees in 310 sec
		MakeRotation360(MainCrystalls, 310*coef, -1);

		//From -0.1 to 0.1 in 80 sec
		MakeVerticalYoYo(MainCrystalls, 80, -0.1f, 0.1f);

		//360 degrees 90 seconds
		MakeRotation360(CrystallOrbit1, 90*coef, -1);

		//From -0.1 to 0.2 in 70 sec
		MakeVerticalYoYo(Crystall1, 70, -0.1f, 0.2f);

		//360 degrees in 65 sec
		MakeRotation360(Crystall1, 65*coef);

		//360 degrees 65 seconds
		MakeRotation360(CrystallOrbit2, 65*coef);

		//From 1.25 to 1.6 in 50 sec
		MakeVerticalYoYo(Crystall2, 50, 1.25f, 1.6f);

		//360 degrees in 50 sec
		MakeRotation360(Crystall2, 50*coef, -1);

		//360 degrees 50 seconds
		MakeRotation360(CrystallOrbit3, 50*coef);

		//From -1.7 to -1.4 in 40 sec
		MakeVerticalYoYo(Crystall3, 40, -1.7f, -1.4f);

		//360 degrees 40 seconds
		MakeRotation360(CrystallOrbit4, 40*coef);

		//From -0.5 to 1.8 in 65 sec
		MakeVerticalYoYo(Crystall4, 65, -0.5f, 1.8f);

		//360 degrees in 25 sec
		MakeRotation360(Crystall4, 25*coef, -1);

		// Only this component is destroyed. The sequences and tweens are owned by DOTween and go
		// on looping.
		Destroy(this);
	}

	//Direction has to be 1 or -1
	private void MakeRotation360(Transform transform, float time, int direction = 1)
	{
		// Resetting to identity makes both half-turns start from zero rotation.
		transform.localRotation = Quaternion.identity;

		Sequence rotateTo360 = DOTween.Sequence();
		
		// The full turn is split into two linear 180-degree halves, placed back to back at 0 and
		// at time/2. A single target of 360 degrees is the same orientation as the start.
		rotateTo360.Insert(0f, DOTween.To(()=>	transform.localRotation, p=> transform.localRotation = p, new Vector3(0f, 180 * direction, 0f), time * 0.5f).SetEase(Ease.Linear)); 
		rotateTo360.Insert(time * 0.5f, DOTween.To(()=>	transform.localRotation, p=> transform.localRotation = p, new Vector3(0f, 360 * direction, 0f), time * 0.5f).SetEase(Ease.Linear)); 
		
		// A count of -1 loops forever. Each restart jumps from 360 degrees back to 0, which is the
		// same orientation, so the spin shows no seam.
		rotateTo360.SetLoops(-1);
	}

	private void MakeVerticalYoYo(Transform transform, float time, float minY, float maxY)
	{
		// Only Y changes. X and Z keep their current local values.
		var endPos = transform.localPosition;
		var startPos = transform.localPosition;
		endPos.y = maxY;
		startPos.y = minY;
		transform.localPosition = startPos;

		// Unlike MakeRotation360, this method applies coef itself. For example, Crystall1 takes 70
		// × 0.02 = 1.4 seconds from -0.1 to 0.2 and the same time back.
		DOTween.To(()=> transform.localPosition, p => transform.localPosition = p, endPos, time*coef).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo);
	}
}
