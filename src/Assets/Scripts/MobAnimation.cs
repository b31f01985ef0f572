// Values of a mob Animator's "AnimationState" parameter.
public enum MobAnimation
{
    Idle,
    Attack,
    Dead,
    Hit
}
