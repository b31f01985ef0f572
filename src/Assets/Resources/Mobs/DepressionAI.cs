/*
 * A chasing mob whose hit calls DepressionAttack on the player with damage, or with weakerDamage
 * when the "Weaker depression" value in PlayerPrefs is non-zero. On death it hands the Depression
 * drop rates and its MobHealth maxHealth to SpawnDrops.
 */
using UnityEngine;

public class DepressionAI : ChasingMobAI {
    public int damage = 2;
    public int weakerDamage = 1;

    // It holds on to the player: he is hurt and can't shoot until he teleports.
    protected override void HitPlayer(Player player) {
        int attackDamage = damage;
        if (PlayerPrefs.GetInt("Weaker depression") != 0) {
            attackDamage = weakerDamage;
        }
        // This is checked last, so a fictional mob deals 0 even when the boost is set.
        if (fictional) {
            attackDamage = 0;
        }
        Record.Event("mob attack", "depression", "attached to player", string.Empty, string.Empty, string.Empty);
        player.DepressionAttack(attackDamage);
    }

    protected override void RegisterDeath(SpawnDrops spawnDrops) {
        spawnDrops.RegisterDeath(
            gameObject,
            spawnDrops.DepressionHealthDropRate,
            spawnDrops.DepressionResourceDropRate,
            spawnDrops.DepressionResourceDropAmount,
            GetComponent<MobHealth>().maxHealth,
            spawnDrops.DepressionBoostDropRate,
            spawnDrops.DepressionConsumableDropRate);
    }
}
