using System;
using Core.Utils;
using UnityEngine;

/// <summary>
/// The player's id, made once and kept across launches.
/// </summary>
public class PlayerHandler : MonoSingleton<PlayerHandler>
{
    private const string PLAYER_ID_KEY = "player_id";

    public string GetPlayerID()
    {
        string playerId = PlayerPrefs.GetString(PLAYER_ID_KEY);
        if (string.IsNullOrEmpty(playerId))
        {
            playerId = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(PLAYER_ID_KEY, playerId);
        }
        return playerId;
    }
}
