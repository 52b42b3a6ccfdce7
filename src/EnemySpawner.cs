/*
 * Spawns ghost enemies from a coroutine around the VR camera, tracks them in Enemies and keeps the
 * compass in sync. SetupSpawner sets the delay and live cap for a difficulty and should run before
 * BeginSpawn, which starts the loop and sizes the compass from MaxEnemyCount. Each spawn is placed
 * along PlayerViewDirection, shifted sideways when another enemy lies within 30 degrees of it, and
 * given a type rolled from a pool that widens with time since ResetTime. RestartSpawner resets
 * that clock and restarts the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    public float
     InnerRadius = 25f,
     OuterRadius = 30f,
     SpawnDelay = 1f;

    public GameObject[] EnemyPrefabs;

    public List<Monster> Enemies = new List<Monster>();

    public int
     lastEnemyCount;

    /// <summary>
    /// Relative weights, not true percentages, for types 0 to 3 in GetRandomGhostType; their order
    /// fixes the bands a roll falls into.
    /// </summary>
    public float SimpleGhostSpawnPercent, FastGhostSpawnPercent, TankGhostSpawnPercent, BossGhostSpawnPercent;


    public static EnemySpawner Instance;

    public Vector3 PlayerViewDirection;

    public int
     CurrentEnemyCount,
     MaxEnemyCount,
     HandsCount,
     EnemyCount = 5; // Enemies To Spawn

    /// <summary>
    /// While set, a later roll of that type spawns a type 0 enemy instead, so at most one boss and
    /// one tank appear per setting of the flag.
    /// </summary>
    public bool BossSpawned = false, TankSpawned = false;


    public int
     SpawnDelayEasy,
     SpawnDelayMedium,
     SpawnDelayHard;


    /// <summary>
    /// Compass targets are rebuilt only when the list size differs from the last frame.
    /// </summary>
    void Update()
    {
        if (Enemies.Count > 0)
        {
            if (lastEnemyCount != Enemies.Count)
            {
                CompassController.Instance.UpdateCompassTargets();
            }
            lastEnemyCount = Enemies.Count;
        }
    }

    string[] enemyNames = new string[] { "Prisoner", "Countess", "Blacksmith", "Boss" };


    float spawnPercMax;
    /// <summary>
    /// The roll ceiling starts at half the simple weight, so only type 0 can come out at first,
    /// then grows by the other weights over FillTime until it reaches the full sum. With weights
    /// 50, 20, 20, 10 and FillTime 60, the ceiling is 25 at 0 s, 75 at 60 s and 100 from 90 s on.
    /// </summary>
    public int GetRandomGhostType()
    {
        SpawnTimer = Time.timeSinceLevelLoad - ResetTime;

        spawnPercMax = Mathf.Min(SimpleGhostSpawnPercent + FastGhostSpawnPercent + TankGhostSpawnPercent + BossGhostSpawnPercent, SimpleGhostSpawnPercent / 2f + SpawnTimer * ((FastGhostSpawnPercent + TankGhostSpawnPercent + BossGhostSpawnPercent) / FillTime));

        float randomNumber = UnityEngine.Random.Range(0, spawnPercMax);


        if (randomNumber < SimpleGhostSpawnPercent) return 0;
        if (randomNumber >= SimpleGhostSpawnPercent && randomNumber < SimpleGhostSpawnPercent + FastGhostSpawnPercent) return 1;
        if (randomNumber >= SimpleGhostSpawnPercent + FastGhostSpawnPercent && randomNumber < SimpleGhostSpawnPercent + FastGhostSpawnPercent + TankGhostSpawnPercent) return 2;
        return 3;
    }

    /// <summary>
    /// Levels other than 0, 1 or 2 leave SpawnDelay and MaxEnemyCount unchanged.
    /// </summary>
    public void SetupSpawner(int difficultyLvl)
    {
        switch (difficultyLvl)
        {
            case 0:
                SpawnDelay = SpawnDelayEasy;
                MaxEnemyCount = 3;
                Debug.Log("Spawner Setup: Difficulty - Easy");
                break;
            case 1:
                SpawnDelay = SpawnDelayMedium;
                MaxEnemyCount = 4;
                Debug.Log("Spawner Setup: Difficulty - Medium");
                break;
            case 2:
                SpawnDelay = SpawnDelayHard;
                MaxEnemyCount = 5;
                Debug.Log("Spawner Setup: Difficulty - Hard");
                break;
        }
    }

    /// <summary>
    /// The compass stays hidden until BeginSpawn shows it.
    /// </summary>
    void Start()
    {
        Instance = gameObject.GetComponent<EnemySpawner>();
        CompassC.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stopping coroutines first keeps a single spawn loop running, and the new ResetTime restarts
    /// the type ramp.
    /// </summary>
    public void RestartSpawner()
    {
        CompassC.ClearCompass();
        ResetTime = Time.timeSinceLevelLoad;
        StopAllCoroutines();
        BeginSpawn();
    }

    public void BeginSpawn()
    {
        StartCoroutine(SpawnEnemies());

        CompassC.gameObject.SetActive(true);
        CompassC.InitCompass(MaxEnemyCount);
    }

    public void StopSpawn()
    {
        StopAllCoroutines();
    }

    public CompassController CompassC;

    public float SpawnTimer;
    public float FillTime;
    public float ResetTime;

    IEnumerator SpawnEnemies()
    {
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < EnemyCount; i++)
        {
            // Each wait is uniform in SpawnDelay plus or minus half a second, e.g. 1.5 to 2.5 s
            // for a delay of 2.
            yield return new WaitForSeconds(UnityEngine.Random.Range(SpawnDelay - 0.5f, SpawnDelay + 0.5f));

            // While the live cap is reached, the loop counter steps back, so this skip does not use
            // up one of the planned spawns.
            if (Enemies.Count == MaxEnemyCount)
            {
                i--;
                continue;
            }

            // The spawn point lies OuterRadius units along the view direction; its height is
            // replaced further down.
            Vector3 randomPos = (PlayerViewDirection) * OuterRadius;

            Vector3 tpos = randomPos;

            bool allowByAngle = true;

            // closestEnemy ends up as the last enemy in list order within 30 degrees of the new
            // point, as seen from the camera.
            for (int j = 0; j < Enemies.Count; j++)
            {
                Vector3 dirCurrent = Enemies[j].transform.position - WeaponController.Instance.VrCamTransform.position;
                Vector3 dirNew = tpos - WeaponController.Instance.VrCamTransform.position;

                float angle = Vector3.Angle(dirCurrent, dirNew);

                if (angle < 30)
                {
                    allowByAngle = false;
                    closestEnemy = Enemies[j].gameObject;
                    Debug.Log("<color=yellow>EnemySpawner: </color>Angle < 30");
                }    
            }

            // The point moves 1.5 to 2 units to a random side, perpendicular to the horizontal
            // line from the camera to that enemy.
            if (!allowByAngle && closestEnemy != null)
            {
                float rnd = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f));

                if (rnd < 0f)
                {
                    tpos += Vector3.Cross((WeaponController.Instance.VrCamTransform.position - closestEnemy.transform.position).normalized, Vector3.up) * UnityEngine.Random.Range(1.5f, 2f);
                }
                else
                {
                    tpos += Vector3.Cross((WeaponController.Instance.VrCamTransform.position - closestEnemy.transform.position).normalized, Vector3.up) * -UnityEngine.Random.Range(1.5f, 2f);
                }
            }

            int enemyType = GetRandomGhostType();

            bool allowSpawn = true;

            if (enemyType == 3 && BossSpawned == true)
            {
                allowSpawn = false;
            }

            if (enemyType == 2 && TankSpawned == true)
            {
                allowSpawn = false;
            }

            if (enemyType == 3 && allowSpawn == true)
            {
                BossSpawned = true;
            }

            if (enemyType == 2 && allowSpawn == true)
            {
                TankSpawned = true;
            }

            // The same fallback index is used here and in the prefab lookup, so the log names the
            // type actually spawned.
            Debug.Log("<color=yellow>EnemySpawner: </color>Spawning enemy: " + enemyNames[allowSpawn ? enemyType : 0]);

            // Height is random between 1.2 and 1.4; the rotation then faces the camera.
            Vector3 pos = new Vector3(tpos.x, UnityEngine.Random.Range(1.2f, 1.4f), tpos.z);

            Quaternion rot = Quaternion.LookRotation((WeaponController.Instance.VrCamTransform.position - pos).normalized, Vector3.up);

            GameObject enemy = Instantiate(EnemyPrefabs[allowSpawn ? enemyType : 0], pos, rot) as GameObject;

            CurrentEnemyCount++;

            Enemies.Add(enemy.GetComponent<Monster>());
            CompassController.Instance.UpdateCompassTargets();
        }
    }

    GameObject closestEnemy;

    /// <summary>
    /// Returns the enemy furthest left, or right, in camera space by local x. Enemies must hold at
    /// least one entry, since Enemies[0] is read first.
    /// </summary>
    public GameObject GetMostToView(bool left)
    {
        GameObject hEnemy = Enemies[0].gameObject;

        for (int i = 0; i < Enemies.Count; i++)
        {
            Vector3 pos1 = WeaponController.Instance.VrCamTransform.InverseTransformPoint(hEnemy.transform.position);

            Vector3 pos2 = WeaponController.Instance.VrCamTransform.InverseTransformPoint(Enemies[i].transform.position);

            if (left)
            {
                if (pos2.x < pos1.x)
                {
                    hEnemy = Enemies[i].gameObject;
                }
            }
            else
            {
                if (pos2.x > pos1.x)
                {
                    hEnemy = Enemies[i].gameObject;
                }
            }
        }

        return hEnemy;
    }

}
