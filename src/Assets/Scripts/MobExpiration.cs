/*
 * Turns a mob into a corpse after a delay. StartExpiration starts Expire, which waits duration
 * seconds, sets the expired flag and moves the mob's sprites to the MobCorpses sorting layer.
 * ResetExpiration clears the flag and puts the sprites back on Mobs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MobExpiration : MonoBehaviour {
    public float duration;

    bool expired;

    public void StartExpiration () {
        StartCoroutine(Expire());
        if(Globals.IsCurrentGameEndless())
          PathologicalGames.PoolManager.Pools["Main"].Despawn(transform, 30.0f);
    }
    
    public void ResetExpiration() {
        expired = false;
        if (gameObject.GetComponent<SpriteRenderer>()) {
            gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "Mobs";
        }
        if (gameObject.transform.Find("MainSprite")) {
                gameObject.transform.Find("MainSprite").GetComponent<SpriteRenderer>().sortingLayerName = "Mobs";
        }
        // The root and MainSprite renderers are optional, but an Icon child with a SpriteRenderer
        // is required here and in Expire.
        gameObject.transform.Find("Icon").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "Mobs";
    }
    
    IEnumerator Expire() {
        yield return new WaitForSeconds(duration);
        expired = true;
        if (gameObject.GetComponent<SpriteRenderer>()) {
            gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "MobCorpses";
        }
        Transform mainSprite = gameObject.transform.Find("MainSprite");
        if (mainSprite) {
                mainSprite.GetComponent<SpriteRenderer>().sortingLayerName = "MobCorpses";
        }
        gameObject.transform.Find("Icon").gameObject.GetComponent<SpriteRenderer>().sortingLayerName = "MobCorpses";
    }
    
    public bool Expired() {
        return expired;
    }

    public void SetExpired(bool isExpired) {
        expired = isExpired;
    }
}
