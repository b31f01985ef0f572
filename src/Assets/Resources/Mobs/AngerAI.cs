using UnityEngine;

public class AngerAI : ChasingMobAI {
    public int nrResources = 5;

    // It makes the player drop resources (score in endless) and lose his temper: his lamp fires in a frenzy.
    protected override void HitPlayer(Player player) {
        int attackResources = nrResources;
        if (fictional) {
            attackResources = 0;
        }
        Record.Event("mob attack", "anger", "hit player", string.Empty, string.Empty, string.Empty);
        player.AngerAttack(attackResources);
    }

    protected override void RegisterDeath(SpawnDrops spawnDrops) {
        spawnDrops.RegisterDeath(
            gameObject,
            spawnDrops.AngerHealthDropRate,
            spawnDrops.AngerResourceDropRate,
            spawnDrops.AngerResourceDropAmount,
            GetComponent<MobHealth>().maxHealth,
            spawnDrops.AngerBoostDropRate,
            spawnDrops.AngerConsumableDropRate);
    }
}
