// Stand-in for Unity's Animation and Animator: they hold their states and parameters and animate nothing (there are no clips); an Animator
// with root motion moves its object by its Speed parameter, and tells its turn and idle states apart.
using System.Collections.Generic;

namespace UnityEngine {
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationState {
		public float speed = 1f, time, length;
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
	}

	public class Animation : Behaviour {
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip;
		public AnimationState this[string name] { get { AnimationState s; if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState(); return s; } }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode) { this[animation].time = 0f; return true; }
		public AnimationState PlayQueued(string animation) { return this[animation]; }
		public void Stop() { }
	}

	public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
	public enum AvatarTarget { Root, Body, LeftFoot, RightFoot, LeftHand, RightHand }
	public enum HumanBodyBones { Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand }
	public struct MatchTargetWeightMask { public Vector3 positionXYZWeight; public float rotationWeight; public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight; } }

	public struct AnimatorStateInfo {
		public int nameHash;
		public float normalizedTime;
		public bool IsName(string name) { return Animator.StringToHash(name) == nameHash; }
	}

	public class Animator : Behaviour {
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public float speed = 1f;
		public bool applyRootMotion, isHuman;
		// Unity hashes names with CRC-32.
		public static int StringToHash(string name) {
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
			return (int)~crc;
		}
		T Get<T>(string name) { object v; return parameters.TryGetValue(name, out v) ? (T)v : default(T); }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public void SetInteger(string name, int value) { parameters[name] = value; }
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public int GetInteger(string name) { return Get<int>(name); }
		public bool GetBool(string name) { return Get<bool>(name); }
		// The battle characters' controller (art that is missing) stands in its idle state and turns while its doTurn parameter is set.
		static readonly int idle = StringToHash("Base Layer.BattleIdle"), turn = StringToHash("Base Layer.Turn");
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { nameHash = GetBool("doTurn") ? turn : idle }; }
		// A physics step: the root motion of the walk, at Speed units a second forward, played at the animator's speed.
		internal void Step() { if (applyRootMotion) transform.position += transform.forward * (GetFloat("Speed") * speed * Time.deltaTime); }
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
		// No clip plays, so the match is reached at once, by the mask's weights.
		public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime) {
			transform.position += Vector3.Scale(matchPosition - transform.position, weightMask.positionXYZWeight);
			transform.rotation = Quaternion.Slerp(transform.rotation, matchRotation, weightMask.rotationWeight);
		}
	}
}
