using TalviNix.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TalviNix
{
  public class SurvivalBossSummoner : MonoBehaviour
  {
    /// <summary>
    /// A geometry event id no boss geometry handles itself; the geometry passes it on to its
    /// listeners.
    /// </summary>
    private enum GeometryAnimationEvent { MOVEMENT_STATE = 50 }

    public CharacterCollection characterCollection;

    public SpawnPoint spawnPoint;
    public Transform finalPosition;

    public float preSpawnDelay;
    public float spawnDelay;
    public float spawnTotalTime;

    public UnityEvent onSpawn;

    private string _usedCharacter;

    /// <summary>
    /// A null or empty name picks a random character; the collection must not be empty.
    /// </summary>
    public void Spawn(string name)
    {
      if (string.IsNullOrEmpty(name))
      {
        name = characterCollection.characters[Random.Range(0, characterCollection.characters.Length)].name;
      }

      _usedCharacter = name;

      StartCoroutine(_SpawnRoutine());
    }

    IEnumerator _SpawnRoutine()
    {
      // stop the timer and assign the player

      GameManagers.Match.Timer.StopCountdown();
      // Stops any running countdown before the boss joins.
      characterCollection.UseCharacter(_usedCharacter, spawnPoint);

      characterCollection.JoinCharacters(true, true, true);

      // wait for character to be ready

      yield return new WaitUntil(() => { return characterCollection.CharactersReady; });

      var entity = characterCollection.GetPlayerEntity(_usedCharacter);

      if (entity)
      {
        // animate the boss: might want to move this somewhere nicer

        yield return null;

        entity.AvatarState.avatar.Geometry.AnimationEventHandler((int)GeometryAnimationEvent.MOVEMENT_STATE, BoolEventData.c_False);

        yield return null;

        // wait the desired spawn delay

        yield return new WaitForSeconds(spawnDelay);

        // keep the animation state, but spawn now

        BossController.instance.transform.position = (finalPosition != null ? finalPosition : spawnPoint.transform).position;

        yield return new WaitForSeconds(preSpawnDelay);

        onSpawn.Invoke();

        // The remaining time is spawnTotalTime minus both delays. For example, total 5, delays 1
        // and 2 give a 2-second wait; a negative result waits no time.
        yield return new WaitForSeconds(spawnTotalTime - preSpawnDelay - spawnDelay);

        // allow the boss to move in the desired spawn point
        BossController.instance.enabled = true;
        BossController.instance.SetRigidbodyConstraints(false);

        FreeBossCursor cursor = BossController.instance.Cursor as FreeBossCursor;

        if (cursor != null)
        {
          cursor.cursorCollider.isTrigger = true;
        }

        // Requires at least one hero in allHeroPlayers, or indexing throws.
        BossController.instance.Cursor.transform.position = PlayerEntity.allHeroPlayers[0].transform.position;
      }
    }

    public void PlayCameraEvent(int gameCameraEvent)
    {
      GameCamera.instance?.PlayEvent((GameCamera.GameCameraEvent)gameCameraEvent);
    }

    public void IncapacitateAllHeroes(float time)
    {
      foreach (var hero in PlayerEntity.allHeroPlayers)
      {
        // Each hero is pushed directly away from the summoner's position.
        hero.AvatarState.Incapacitate((hero.transform.position - transform.position).normalized, time, false);
      }
    }
  }
}
