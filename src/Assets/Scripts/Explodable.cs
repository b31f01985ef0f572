using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Explodable : MonoBehaviour
{
    private GameObject explosion;
    /// <summary>
    /// Set false for 0.1 s by DisableChainReaction.
    /// </summary>
    private bool canGenerateChainReaction = true; //for optimization reasons

    private void Update()
    {
        if (explosion == null)
        {
            return;
        }

        // The pooled explosion goes inactive when it is despawned. Dropping the reference lets
        // Explode spawn a new one.
        if (!explosion.activeSelf)
        {
            explosion = null;
            return;
        }

        //KEEP EXPLOSION IN PLACE
        explosion.transform.position = transform.position;
    }

    private IEnumerator ExplodeHit()
    {
        yield return new WaitForSeconds(0.2f); //so it doesn't kill the mob when it's still at the mob spawner
        //all enemies except boss are oneshot by explosion
        if (GetComponent<MobHealth>())
            GetComponent<MobHealth>().Hit(1);

        //mob components hits - useful in case the mob is too big for the explosion - value 1 because player bullet is worth 1 in such cases
        if (GetComponent<DepressionAI>() != null)
            GetComponent<DepressionAI>().OnHit();
        if (GetComponent<AngerAI>() != null)
            GetComponent<AngerAI>().OnHit();
        if (GetComponent<SocialAnxietyAI>() != null)
            GetComponent<SocialAnxietyAI>().OnHit();
        if (GetComponent<ParanoiaAI>() != null)
            GetComponent<ParanoiaAI>().OnHit();
        if (GetComponent<TerrorAI>() != null)
            GetComponent<TerrorAI>().OnHit();
    }

    public void Explode()
    {
        //A mob can only have one explosion at a time.
        if (explosion != null)
        {
            return;
        }

        // The reference is kept until the pooled object goes inactive, which blocks further
        // explosions on this mob.
        explosion = PathologicalGames.PoolManager.Pools["Main"].Spawn("Explosion", transform.position, Quaternion.identity).gameObject;
        StartCoroutine(ExplodeHit());
    }

    public bool CanGenerateChainReaction()
    {
        return canGenerateChainReaction;
    }

    /// <summary>
    /// Each call starts its own timer; the first one to finish turns chain reactions back on.
    /// </summary>
    public void DisableChainReaction()
    {
        canGenerateChainReaction = false;
        StartCoroutine(EnableChainReaction());
    }

    private IEnumerator EnableChainReaction()
    {
        yield return new WaitForSeconds(0.1f);
        canGenerateChainReaction = true;
    }
}
