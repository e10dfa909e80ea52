/*
 * Keeps the highscore in PlayerPrefs and hands scores, the leaderboard and the achievement screens
 * to the engine's Social API. The single instance asks the local user to authenticate when it is
 * created.
 */
using com.beltelor.LORVARELLib.Utilities;
using UnityEngine;

/// <summary>The highscore, kept in PlayerPrefs, and the signed-in user's leaderboards and achievements.</summary>
public class DexLand {
  const string PP_HIGHSCORE = "highscore", LEADERBOARD = "highscores";

  public static readonly DexLand i = new DexLand();

  DexLand() { Social.localUser.Authenticate(success => { }); }

  public int highscore => PlayerPrefs.GetInt(PP_HIGHSCORE, 0);
  /// <summary>
  /// This is true only after the authentication that the constructor started has succeeded.
  /// </summary>
  public bool highscoresSupported => Social.localUser.authenticated;

  public void registerHighScore(int score) {
    PlayerPrefsExts.SetIntAndSave(PP_HIGHSCORE, score);
    Social.ReportScore(score, LEADERBOARD, success => { });
  }

  public void showHighscores() => Social.ShowLeaderboardUI();
  public void showAchievements() => Social.ShowAchievementsUI();
}
