// Stand-in for the iTween tween library: MoveTo/MoveFrom/MoveAdd, RotateTo and FadeTo with the Hash
// keys the scripts use (case-insensitive: time, delay, easetype, looptype, islocal, ignoretimescale,
// x, y, z, alpha, oncomplete, oncompletetarget). Each call adds an iTween component to the target,
// which changes the value frame by frame over simulated time and then removes itself.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInOutSine,
		easeOutQuint,
		easeInOutExpo,
		easeOutExpo,
	}

	enum Kind { Move, Rotate, Fade }
	enum Method { To, From, Add }
	enum Loop { None, PingPong }

	// settings (plain values only, so a cloned object's tween copies cleanly)
	Kind mKind;
	Method mMethod;
	float mTime = 1f;
	float mDelay;
	EaseType mEase = EaseType.easeOutExpo;
	Loop mLoop = Loop.None;
	bool mIsLocal;
	bool mHasX, mHasY, mHasZ;
	Vector3 mValue;
	float mAlpha;
	string mOnComplete;
	GameObject mOnCompleteTarget;

	// run state
	bool mBegun;
	bool mDone;
	float mWaited;
	float mRun;
	Vector3 mFrom, mTo;
	Renderer[] mRenderers;
	float[] mFromAlpha;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			h[args[i].ToString()] = args[i + 1];
		}
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Move, Method.To);
	}

	/// <summary>Jumps to the given values and tweens back to where the object was.</summary>
	public static void MoveFrom(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Move, Method.From);
	}

	/// <summary>Moves by the given amounts.</summary>
	public static void MoveAdd(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Move, Method.Add);
	}

	/// <summary>Turns to the given Euler angles (degrees), the short way round unless an angle is beyond ±360.</summary>
	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Rotate, Method.To);
	}

	/// <summary>Fades the alpha of the material colour of the renderers of target and its children.</summary>
	public static void FadeTo(GameObject target, Hashtable args)
	{
		Launch(target, args, Kind.Fade, Method.To);
	}

	/// <summary>Stops every tween on target (not its children).</summary>
	public static void Stop(GameObject target)
	{
		if (target == null)
		{
			return;
		}
		foreach (iTween t in target.GetComponents<iTween>())
		{
			t.Kill();
		}
	}

	static void Launch(GameObject target, Hashtable args, Kind kind, Method method)
	{
		if (target == null)
		{
			return;
		}
		iTween t = target.AddComponent<iTween>();
		t.Setup(kind, method, args ?? new Hashtable());
		if (t.mDelay <= 0f)
		{
			t.Begin();
		}
	}

	void Setup(Kind kind, Method method, Hashtable raw)
	{
		Hashtable args = new Hashtable(StringComparer.OrdinalIgnoreCase);
		foreach (DictionaryEntry e in raw)
		{
			args[e.Key.ToString()] = e.Value;
		}
		mKind = kind;
		mMethod = method;
		mTime = GetFloat(args, "time", 1f);
		mDelay = GetFloat(args, "delay", 0f);
		mIsLocal = args.ContainsKey("islocal") && Convert.ToBoolean(args["islocal"]);
		mHasX = args.ContainsKey("x");
		mHasY = args.ContainsKey("y");
		mHasZ = args.ContainsKey("z");
		mValue = new Vector3(GetFloat(args, "x", 0f), GetFloat(args, "y", 0f), GetFloat(args, "z", 0f));
		mAlpha = GetFloat(args, "alpha", 0f);
		if (args.ContainsKey("easetype"))
		{
			object e = args["easetype"];
			if (e is EaseType)
			{
				mEase = (EaseType)e;
			}
			else
			{
				EaseType parsed;
				if (Enum.TryParse(e.ToString(), true, out parsed))
				{
					mEase = parsed;
				}
				else
				{
					Debug.LogWarning("iTween: unknown easetype " + e);
				}
			}
		}
		if (args.ContainsKey("looptype") && string.Equals(args["looptype"].ToString(), "pingpong", StringComparison.OrdinalIgnoreCase))
		{
			mLoop = Loop.PingPong;
		}
		mOnComplete = args.ContainsKey("oncomplete") ? args["oncomplete"] as string : null;
		mOnCompleteTarget = args.ContainsKey("oncompletetarget") ? args["oncompletetarget"] as GameObject : null;
		if (mOnCompleteTarget == null)
		{
			mOnCompleteTarget = gameObject;
		}
	}

	static float GetFloat(Hashtable args, string key, float fallback)
	{
		if (!args.ContainsKey(key) || args[key] == null)
		{
			return fallback;
		}
		return Convert.ToSingle(args[key], System.Globalization.CultureInfo.InvariantCulture);
	}

	void Kill()
	{
		if (!mDone)
		{
			mDone = true;
			Destroy(this);
		}
	}

	/// <summary>After the delay: a newer tween of the same kind replaces a running one; start values are taken now.</summary>
	void Begin()
	{
		mBegun = true;
		foreach (iTween other in GetComponents<iTween>())
		{
			if (other != this && other.mBegun && !other.mDone && other.mKind == mKind)
			{
				other.Kill();
			}
		}
		Transform t = transform;
		switch (mKind)
		{
			case Kind.Move:
			{
				Vector3 now = mIsLocal ? t.localPosition : t.position;
				Vector3 given = new Vector3(mHasX ? mValue.x : now.x, mHasY ? mValue.y : now.y, mHasZ ? mValue.z : now.z);
				if (mMethod == Method.From)
				{
					mFrom = given;
					mTo = now;
				}
				else if (mMethod == Method.Add)
				{
					mFrom = now;
					mTo = now + mValue;
				}
				else
				{
					mFrom = now;
					mTo = given;
				}
				break;
			}
			case Kind.Rotate:
			{
				Vector3 now = mIsLocal ? t.localRotation.eulerAngles : t.rotation.eulerAngles;
				mFrom = now;
				mTo = new Vector3(
					mHasX ? Target(now.x, mValue.x) : now.x,
					mHasY ? Target(now.y, mValue.y) : now.y,
					mHasZ ? Target(now.z, mValue.z) : now.z);
				break;
			}
			case Kind.Fade:
			{
				mRenderers = GetComponentsInChildren<Renderer>();
				mFromAlpha = new float[mRenderers.Length];
				for (int i = 0; i < mRenderers.Length; i++)
				{
					mFromAlpha[i] = mRenderers[i].material.color.a;
				}
				break;
			}
		}
		if (mTime <= 0f)
		{
			Apply(1f);
			Complete();
		}
		else
		{
			Apply(0f);
		}
	}

	/// <summary>End angle for a turn from `from` to `to`: the short way round, or literally when beyond ±360 (spins).</summary>
	static float Target(float from, float to)
	{
		if (Math.Abs(to) > 360f)
		{
			return to;
		}
		float delta = (to - from) % 360f;
		if (delta > 180f)
		{
			delta -= 360f;
		}
		else if (delta < -180f)
		{
			delta += 360f;
		}
		return from + delta;
	}

	void Update()
	{
		if (mDone)
		{
			return;
		}
		float dt = Time.deltaTime;
		if (!mBegun)
		{
			mWaited += dt;
			if (mWaited < mDelay)
			{
				return;
			}
			dt = mWaited - mDelay;
			Begin();
			if (mDone)
			{
				return;
			}
		}
		mRun += dt;
		if (mLoop == Loop.PingPong)
		{
			float p = mRun / mTime % 2f;
			Apply(Ease(p <= 1f ? p : 2f - p));
		}
		else if (mRun >= mTime)
		{
			Apply(1f);
			Complete();
		}
		else
		{
			Apply(Ease(mRun / mTime));
		}
	}

	void Apply(float f)
	{
		Transform t = transform;
		switch (mKind)
		{
			case Kind.Move:
			{
				Vector3 v = mFrom + (mTo - mFrom) * f;
				if (mIsLocal)
				{
					t.localPosition = v;
				}
				else
				{
					t.position = v;
				}
				break;
			}
			case Kind.Rotate:
			{
				Quaternion q = Quaternion.Euler(mFrom + (mTo - mFrom) * f);
				if (mIsLocal)
				{
					t.localRotation = q;
				}
				else
				{
					t.rotation = q;
				}
				break;
			}
			case Kind.Fade:
			{
				for (int i = 0; i < mRenderers.Length; i++)
				{
					if (mRenderers[i] == null)
					{
						continue;
					}
					Material m = mRenderers[i].material;
					Color c = m.color;
					c.a = mFromAlpha[i] + (mAlpha - mFromAlpha[i]) * f;
					m.color = c;
				}
				break;
			}
		}
	}

	void Complete()
	{
		mDone = true;
		Destroy(this);
		if (!string.IsNullOrEmpty(mOnComplete) && mOnCompleteTarget != null)
		{
			mOnCompleteTarget.SendMessage(mOnComplete, SendMessageOptions.DontRequireReceiver);
		}
	}

	float Ease(float t)
	{
		switch (mEase)
		{
			case EaseType.linear:
				return t;
			case EaseType.easeInOutSine:
				return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
			case EaseType.easeOutQuint:
			{
				float u = t - 1f;
				return u * u * u * u * u + 1f;
			}
			case EaseType.easeInOutExpo:
				if (t <= 0f)
				{
					return 0f;
				}
				if (t >= 1f)
				{
					return 1f;
				}
				return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20f * t - 10f) : 1f - 0.5f * (float)Math.Pow(2, -20f * t + 10f);
			default: // easeOutExpo
				return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10f * t);
		}
	}
}
