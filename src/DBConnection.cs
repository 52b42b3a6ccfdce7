/*
 * Talks to a leaderboard web service over HTTP GET requests and fills the leaderboard screen with
 * what comes back. GetData is the entry point: it starts one long coroutine that checks the
 * player's stored rank and score, uploads the local score when the server has none or a lower one,
 * then fetches the row count, the player's rank, the top and bottom entries and the entries around
 * the player, each request waiting on the previous one. The results go into
 * LeaderboardUIController rows, and DBDataLoaded fires only when every step succeeds. The other
 * coroutines send single requests and mostly just log the reply. The public user fields and
 * loadError are shared state that the main coroutine both reads and updates.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;

/// <summary>
/// Instance refers to whichever DBConnection ran Start most recently, and static callers reach the
/// URLs and user data through it.
/// </summary>
public class DBConnection : MonoBehaviour
{
    //script instance
    public static DBConnection Instance;

    //scores urls
    public string GetScoresVarURL;
    /// <summary>
    /// Query parameters are appended straight onto these URL strings (for example GetRankByIDURL +
    /// "id=" + id), so each configured value must end exactly where a parameter can begin.
    /// GetScoresTotalURL and GetScoresMMURL are requested exactly as configured, with nothing
    /// appended.
    /// </summary>
    public string GetScoresTotalURL;
    public string GetScoresNearURL;
    public string GetScoresMMURL;
    public string GetRankByIDURL;
    public string GetScoreByURL;
    public string GetScoreURL;
    public string AddScoreURL;

    // network availability
    public bool NetworkAvailable;

    //data params
    public long UserID;
    /// <summary>
    /// May be null; every URL that carries it substitutes an empty string before escaping, so a
    /// null name is sent as an empty name parameter.
    /// </summary>
    public string UserName;
    /// <summary>
    /// Local best score. GetDBTableData uploads it when it beats the server's value and otherwise
    /// overwrites it with the server's score. It also fills the player's own leaderboard row.
    /// </summary>
    public int UserScore;
    string jstr;
    /// <summary>
    /// Set to a failed request's error text during GetDBTableData. It is cleared at the start of
    /// each run, and a non-empty value when the run ends switches the UI to its error state.
    /// </summary>
    public string loadError;

    /// <summary>
    /// CultureInfo is created with useUserOverride false so the format does not follow the device's
    /// regional settings. Its NumberFormat is writable, which lets Start change the group
    /// separator.
    /// </summary>
    NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;

    //DB download event 
    public event EventHandler DBDataLoaded;

    /// <summary>
    /// Instance is assigned here and not in Awake, so it stays null until this component's Start
    /// has run; code that reads DBConnection.Instance earlier gets null.
    /// </summary>
    private void Start()
    {
        Instance = gameObject.GetComponent<DBConnection>();

        // Every score passes through ToString("N0", nfi): no decimals, and groups split by dots.
        // For example, 1234567 becomes "1.234.567" and 950 stays "950".
        nfi.NumberGroupSeparator = ".";
    }

    //DBDataLoaded event
    private void OnDBDataLoaded()
    {
        // The event is null while nobody is subscribed, so it is checked before invoking it.
        if (DBDataLoaded != null)
        {
            DBDataLoaded(this, new EventArgs());
        }
    }

    // Get the scores and write them to the log.
    // remember to use StartCoroutine when calling this function!
    IEnumerator GetScores()
    {
        // Sends one request to GetScoreURL and only logs the result; nothing is parsed or stored.
        Debug.Log("Trying to load scores");

        WWW www = new WWW(GetScoreURL);

        yield return www;

        // check for errors
        if (www.error != null)
        {
            print("There was an error getting the high score: " + www.error);
        }
        else
        {
            Debug.Log(www.text);
        }
    }

    // Get the scores and write them to the log.
    // remember to use StartCoroutine when calling this function!
    IEnumerator GetScoresNear()
    {
        Debug.Log("Trying to load scores");

        // Uses GameController.Instance.LastHighscore, which GetDBTableData may have replaced with
        // the server's score. The reply is only logged.
        string post_url = GetScoresNearURL + "pscore=" + GameController.Instance.LastHighscore;

        WWW www = new WWW(post_url);

        yield return www;

        // check for errors
        if (www.error != null)
        {
            print("There was an error getting the high score: " + www.error);
        }
        else
        {
            Debug.Log(www.text);
        }
    }

    IEnumerator GetScoresTotal()
    {
        // Fetches the row count list and logs each count. Nothing is stored, unlike the same
        // request inside GetDBTableData.
        Debug.Log("Trying to load scores Max&Min");

        WWW www = new WWW(GetScoresTotalURL);

        yield return www;

        // check for errors
        if (www.error != null)
        {
            print("There was an error getting mm scores: " + www.error);
        }
        else
        {
            Debug.Log(www.text);
            // Only replies that contain a '<' are parsed. A plain reply with no '<' is logged and
            // otherwise ignored.
            if (www.text.Contains("<"))
            {
                // Keeps only the text before the first '<'. For a reply such as
                // [{"count":"12"}]<x>, the text [{"count":"12"}] goes to the parser.
                string data = www.text.Split('<')[0];

                JSONNode node = JSON.Parse(data);
                foreach (JSONNode n in node.Children)
                {
                    // int.Parse throws on a missing or non-numeric count, and the exception ends
                    // the coroutine.
                    Debug.Log(int.Parse(n["count"].Value));
                }
            }
        }
    }

    /// <summary>
    /// The caller passes onComplete, which runs on both the error branch and the success branch.
    /// NetworkAvailable is always assigned before the callback runs, so the callback can read the
    /// fresh value.
    /// </summary>
    public IEnumerator GetScoresMaxMin(Action onComplete)
    {
        Debug.Log("Trying to load scores Max&Min");

        WWW www = new WWW(GetScoresMMURL);

        yield return www;

        // check for errors
        if (www.error != null)
        {
            print("There was an error getting mm scores: " + www.error);
            // Any request error counts as no network, including an error status returned by a
            // reachable server.
            NetworkAvailable = false;
            onComplete();
        }
        else
        {
            Debug.Log(www.text);
            // Reaching this branch is enough to count as online, whatever the body contains.
            NetworkAvailable = true;
            if (www.text.Contains("<"))
            {
                // Same '<' handling as in GetScoresTotal: the parser sees only the text before the
                // first '<'.
                string data = www.text.Split('<')[0];

                JSONNode node = JSON.Parse(data);
                // Logs how many entries the JSON holds, then the id of each one.
                Debug.Log(node.Count);
                foreach (JSONNode n in node.Children)
                {
                    Debug.Log(long.Parse(n["id"].Value));
                }
            }
            onComplete();
        }

        // Runs after onComplete has returned, so it logs the value the callback saw unless the
        // callback changed it.
        Debug.Log("Network available:" + NetworkAvailable);
    }

    // Remember to use StartCoroutine when calling this function!
    IEnumerator PostScores(long id, string name, int score)
    {
        //This connects to a server side script that will add the name and score.
        // Supply it with a string representing the players name and the players score.
        string post_url = AddScoreURL + "id=" + id + "&name=" + WWW.EscapeURL(name ?? "") + "&score=" + score;

        // Post the URL to the site and create a download object to get the result.
        WWW hs_post = new WWW(post_url);
        // The score is sent as a GET with everything in the query string. For id 7, name "Ann" and
        // score 120, the request goes to AddScoreURL + "id=7&name=Ann&score=120".
        yield return hs_post; // Wait until the download is done

        if (hs_post.error != null)
        {
            // A failed upload is only printed. No flag is set, and the caller cannot tell it
            // failed.
            print("There was an error posting the high score: " + hs_post.error);
        }

        // The response text is logged even after an error, so both messages can appear for one
        // failed post.
        if (hs_post.text != null)
        {
            Debug.Log(hs_post.text);
        }
    }

    // Remember to use StartCoroutine when calling this function!
    IEnumerator PostScoresTest(long id, string name, int score)
    {
        //This connects to a server side script that will add the name and score.
        // Supply it with a string representing the players name and the players score.
        string post_url = AddScoreURL + "id=" + id + "&name=" + WWW.EscapeURL(name ?? "") + "&score=" + score;

        // Post the URL to the site and create a download object to get the result.
        WWW hs_post = new WWW(post_url);
        // Same request as PostScores; only the order of the two log messages differs.
        yield return hs_post; // Wait until the download is done

        if (hs_post.text != null)
        {
            Debug.Log(hs_post.text);
        }

        if (hs_post.error != null)
        {
            print("There was an error posting the high score: " + hs_post.error);
        }
    }

    IEnumerator GetRank(long id)
    {
        // Requests the rank for the given id and logs it. The rank is not stored anywhere.
        string post_url = GetRankByIDURL + "id=" + id;

        // Request the URL and create a download object to get the result.
        WWW hs_post = new WWW(post_url);
        yield return hs_post; // Wait until the download is done

        if (hs_post.text != null)
        {
            Debug.Log(hs_post.text);
            JSONNode node = JSON.Parse(hs_post.text);

            // Parsing happens before the error check. An empty or non-numeric rank makes int.Parse
            // throw, which ends the coroutine before the error message is printed.
            int rank = int.Parse(node["rank"].Value);

            Debug.Log("Rank is: " + rank);
        }

        if (hs_post.error != null)
        {
            print("There was an error getting the rank: " + hs_post.error);
        }
    }

    /// <summary>
    /// Public entry point for refreshing the leaderboard. StartCoroutine ties the work to this
    /// component, so it needs an active GameObject.
    /// </summary>
    public void GetData()
    {
        StartCoroutine(GetDBTableData());
    }

    /// <summary>
    /// Each request starts only after the previous one finishes. A request error stores its message
    /// in loadError and skips every later request, and control falls through to the error check at
    /// the end.
    /// </summary>
    private IEnumerator GetDBTableData()
    {
        // Resets the state from any earlier run before anything loads: clears the error, hides the
        // error text, rows and user selector, and shows the loading circle.
        loadError = null;
        LeaderboardUIController.Instance.ErrorText.SetActive(false);
        LeaderboardUIController.Instance.LoadingCircle.SetActive(true);
        LeaderboardUIController.Instance.SetRows(false);
        LeaderboardUIController.Instance.UserSelector.SetActive(false);

        // This URL is built once and used twice: before the upload to read the stored score, and
        // after it to read the rank that results.
        string getRankURL = GetRankByIDURL + "id=" + UserID;

        WWW wwwGetRankStart = new WWW(getRankURL);

        // userExists becomes true only when the first rank reply contains both rank and score.
        // sendScore decides whether the local score is uploaded.
        bool userExists = false;
        bool sendScore = false;

        int dbUserRank = 0;
        int dbUserScore = 0;

        // Control returns to Unity here until the rank request completes.
        yield return wwwGetRankStart; // Wait until the download is done

        if (wwwGetRankStart.error != null)
        {
            print("There was an error getting rank data: " + wwwGetRankStart.error);
            // An error on this first request skips the upload and every later request.
            loadError = wwwGetRankStart.error;
        }
        else
        {
            // An empty reply leaves userExists false, so the user is treated as new and the score
            // is uploaded.
            if (!string.IsNullOrEmpty(wwwGetRankStart.text))
            {
                string data = wwwGetRankStart.text;
                JSONNode node = JSON.Parse(data);

                Debug.Log("wwwGetRankStart:" + data);

                // Both fields must be present. A reply with only one of them counts as an unknown
                // user.
                if ((node["rank"] != null) && (node["score"] != null))
                {
                    dbUserRank = int.Parse(node["rank"].Value);
                    dbUserScore = int.Parse(node["score"].Value);

                    userExists = true;
                }
            }

            // For example: server 500 and local 800 uploads 800. Server 800 and local 500 keeps
            // 800 and copies it into the local fields. No server entry uploads the local score.
            if (userExists)
            {
                // Only a strictly higher local score is uploaded. Equal scores take the else
                // branch, which writes the same value back.
                if (dbUserScore < UserScore)
                {
                    sendScore = true;
                }
                else
                {
                    // The server score replaces the local one in three places: this field, the
                    // "highscore" PlayerPrefs key and GameController's LastHighscore. They stay in
                    // agreement for the next run.
                    UserScore = dbUserScore;
                    PlayerPrefs.SetInt("highscore", dbUserScore);

                    GameController.Instance.LastHighscore = dbUserScore;
                }
            }
            else
            {
                sendScore = true;
            }

            Debug.Log("userExists:" + userExists);
            Debug.Log("sendScore:" + sendScore);
            Debug.Log("dbUserRank:" + dbUserRank);
            Debug.Log("dbUserScore:" + dbUserScore);

            // The URL is built even when nothing will be sent. The name is escaped, and a null
            // name becomes an empty string.
            string post_url = AddScoreURL + "id=" + UserID + "&name=" + WWW.EscapeURL(UserName ?? "") + "&score=" + UserScore;

            // The request is created only when an upload is needed. Creating a WWW starts the
            // request immediately.
            WWW hs_post = sendScore ? new WWW(post_url) : null;

            // Without an upload there is nothing to wait for, so the coroutine goes straight on in
            // the same frame.
            if (sendScore)
                yield return hs_post; // Wait until the download is done

            // sendScore is tested first, so the null hs_post is never touched when no upload was
            // made.
            if ((sendScore) && (!string.IsNullOrEmpty(hs_post.error)))
            {
                print("There was an error posting the high score: " + hs_post.error);
                loadError = hs_post.error;
            }
            else
            {
                // Logs the upload reply if there was one, then continues. Loading continues
                // whether or not an upload happened.
                if ((sendScore) && (!string.IsNullOrEmpty(hs_post.text)))
                {
                    Debug.Log(hs_post.text);
                }

                // The total row count is needed before the rank checks below, because the bottom
                // positions are worked out from RowsTotal.
                WWW wwwGetTotal = new WWW(GetScoresTotalURL);

                yield return wwwGetTotal;

                if (wwwGetTotal.error != null)
                {
                    print("There was an error getting db rows count data: " + wwwGetTotal.error);
                    loadError = wwwGetTotal.error;
                }
                else
                {
                    if (!string.IsNullOrEmpty(wwwGetTotal.text))
                    {
                        string data = wwwGetTotal.text;

                        JSONNode node = JSON.Parse(data);
                        Debug.Log("JSON Count Rows: " + data);

                        // RowsTotal is set for each child, so the count of the last child in the
                        // reply is the one that remains.
                        foreach (JSONNode n in node.Children)
                        {
                            int total = int.Parse(n["count"].Value);
                            LeaderboardUIController.Instance.RowsTotal = total;
                        }
                    }

                    // The rank is requested again because the upload may have moved the player.
                    // This second reply sets PlayerRank.
                    WWW wwwGetRank = new WWW(getRankURL);

                    yield return wwwGetRank;

                    if (wwwGetRank.error != null)
                    {
                        print("There was an error getting rank data: " + wwwGetRank.error);
                        loadError = wwwGetRank.error;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(wwwGetRank.text))
                        {
                            string data = wwwGetRank.text;
                            JSONNode node = JSON.Parse(data);
                            Debug.Log("JSON Player Rank: " + data);

                            // Unlike the first rank request, this reply is not checked for the
                            // fields first; a missing or non-numeric value makes int.Parse throw
                            // and ends the coroutine.
                            int rank = int.Parse(node["rank"].Value);
                            int score = int.Parse(node["score"].Value);

                            Debug.Log("Getting rank!");
                            Debug.Log("Rank:" + rank + ",Score:" + score);

                            LeaderboardUIController.Instance.PlayerRank = rank;
                            // PlayerItem is built from the local ID, name and score, not from the
                            // score in this reply.
                            LeaderboardUIController.Instance.PlayerItem = new LeaderboardItem() { ID = UserID, Name = UserName, Score = UserScore };
                        }

                        // Fetches the entries shown in the fixed top and bottom rows.
                        WWW wwwGetMinMax = new WWW(GetScoresMMURL);

                        yield return wwwGetMinMax;

                        if (wwwGetMinMax.error != null)
                        {
                            print("There was an error getting max and min scores data: " + wwwGetMinMax.error);
                            loadError = wwwGetMinMax.error;
                        }
                        else
                        {
                            // Stays empty when the reply is empty. In that case the top and bottom
                            // rows keep whatever they showed before.
                            List<LeaderboardItem> itemsMaxMin = new List<LeaderboardItem>();

                            if (!string.IsNullOrEmpty(wwwGetMinMax.text))
                            {
                                string data = wwwGetMinMax.text;
                            
                                Debug.Log("JSON MinMax Scores: " + data);

                                JSONNode node = JSON.Parse(data);

                                // Each array element needs id, name and score fields. id is parsed
                                // as long and score as int.
                                for (int i = 0; i < node.AsArray.Count; i++)
                                {
                                    itemsMaxMin.Add(new LeaderboardItem() { ID = long.Parse(node.AsArray[i]["id"].Value), Name = node.AsArray[i]["name"].Value, Score = int.Parse(node.AsArray[i]["score"].Value) });
                                }

                                // sort and reverse to get ranks
                                itemsMaxMin.Sort(
                                    delegate (LeaderboardItem a, LeaderboardItem b) {
                                        // Sorts ascending by score, and the Reverse call below
                                        // turns that into descending order. For example, scores
                                        // 50, 900, 700, 800 end up as 900, 800, 700, 50.
                                        return a.Score.CompareTo(b.Score);
                                    }
                                );
                                // List.Sort is not stable, so the order of entries with equal
                                // scores is not fixed.
                                itemsMaxMin.Reverse();

                                // The three highest scores fill rows 0 to 2 with ranks 1 to 3,
                                // shown as "rank.name".
                                LeaderboardUIController.Instance.ListRows[0].RankAndNameText.text = string.Format("{0}.{1}", 1, itemsMaxMin[0].Name);
                                LeaderboardUIController.Instance.ListRows[0].ScoreText.text = itemsMaxMin[0].Score.ToString("N0", nfi);
                                LeaderboardUIController.Instance.ListRows[0].ID = itemsMaxMin[0].ID;

                                LeaderboardUIController.Instance.ListRows[1].RankAndNameText.text = string.Format("{0}.{1}", 2, itemsMaxMin[1].Name);
                                LeaderboardUIController.Instance.ListRows[1].ScoreText.text = itemsMaxMin[1].Score.ToString("N0", nfi);
                                LeaderboardUIController.Instance.ListRows[1].ID = itemsMaxMin[1].ID;

                                LeaderboardUIController.Instance.ListRows[2].RankAndNameText.text = string.Format("{0}.{1}", 3, itemsMaxMin[2].Name);
                                LeaderboardUIController.Instance.ListRows[2].ScoreText.text = itemsMaxMin[2].Score.ToString("N0", nfi);
                                LeaderboardUIController.Instance.ListRows[2].ID = itemsMaxMin[2].ID;

                                // The fourth entry after sorting is the lowest of the four. It
                                // goes into row 8, labelled with RowsTotal as its rank, so it
                                // appears as the last place on the board.
                                LeaderboardUIController.Instance.ListRows[8].RankAndNameText.text = string.Format("{0}.{1}", LeaderboardUIController.Instance.RowsTotal, itemsMaxMin[3].Name);
                                LeaderboardUIController.Instance.ListRows[8].ScoreText.text = itemsMaxMin[3].Score.ToString("N0", nfi);
                                LeaderboardUIController.Instance.ListRows[8].ID = itemsMaxMin[3].ID;

                            }

                            // Picks the near-player layout from the player's rank. The default, 5,
                            // shows the player in the middle of rows 3 to 7 and uses the player's
                            // own score as the reference.
                            int requestType = 5;
                            int compareScore = UserScore;

                            int rank = LeaderboardUIController.Instance.PlayerRank;

                            // A player in the top three is already shown in rows 0 to 2. Rows 3 to
                            // 7 then show ranks 4 to 8 instead, using the third-place score as the
                            // reference.
                            if (rank <= 3)
                            {
                                requestType = 6;
                                compareScore = itemsMaxMin[2].Score;
                            }

                            if (rank == 4)
                            {
                                requestType = 1;
                                compareScore = UserScore;
                            }

                            if (rank == 5)
                            {
                                requestType = 2;
                                compareScore = UserScore;
                            }

                            // These checks run in order, and a later match overrides an earlier
                            // one. For example, with RowsTotal 5 and rank 4, type 1 is chosen
                            // first and then replaced by type 4. With RowsTotal 100, ranks 98, 99
                            // and 100 give types 3, 4 and 0, and rank 42 keeps type 5.
                            if (rank == (LeaderboardUIController.Instance.RowsTotal - 2))
                            {
                                requestType = 3;
                                compareScore = UserScore;
                            }

                            if (rank == (LeaderboardUIController.Instance.RowsTotal - 1))
                            {
                                requestType = 4;
                                compareScore = UserScore;
                            }

                            if (rank == LeaderboardUIController.Instance.RowsTotal)
                            {
                                requestType = 0;
                                compareScore = UserScore;
                            }

                            Debug.Log("Current Request Type: " + requestType);
                            Debug.Log("Current Compare Score: " + compareScore);

                            // The service receives the reference score as pscore and the layout
                            // number as case. The reply is read as an array of id, name and score
                            // entries.
                            string scoresVarURL = GetScoresVarURL + "pscore=" + compareScore + "&case=" + requestType;

                            WWW wwwGetVar = new WWW(scoresVarURL);

                            yield return wwwGetVar;

                            if (wwwGetVar.error != null)
                            {
                                print("There was an error getting scores data near player position: " + wwwGetVar.error);
                                loadError = wwwGetVar.error;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(wwwGetVar.text))
                                {
                                    string data = wwwGetVar.text;

                                    JSONNode node = JSON.Parse(data);
                                    Debug.Log("JSON Near Player Scores: " + data);

                                    List<LeaderboardItem> itemsNearPlayer = new List<LeaderboardItem>();

                                    // Like the min-max reply, each element is parsed into a
                                    // LeaderboardItem, and the whole list is then sorted from
                                    // highest to lowest score in each case.
                                    for (int i = 0; i < node.AsArray.Count; i++)
                                    {
                                        itemsNearPlayer.Add(new LeaderboardItem() { ID = long.Parse(node.AsArray[i]["id"].Value), Name = node.AsArray[i]["name"].Value, Score = int.Parse(node.AsArray[i]["score"].Value) });
                                    }

                                    // Each case fills rows 3 to 7, the five rows between the top
                                    // three and the bottom row. When the player appears, the row
                                    // shows the local name, score and ID, and the rows before and
                                    // after it take ranks counted from PlayerRank.
                                    switch (requestType)
                                    {
                                        // The player is last overall. Rows 3 to 7 show five
                                        // entries ranked PlayerRank-5 to PlayerRank-1, so five
                                        // entries are needed, and the player's own place is the
                                        // RowsTotal rank in row 8.
                                        case 0:
                                            itemsNearPlayer.Sort(
                                            delegate (LeaderboardItem a, LeaderboardItem b) {
                                                return a.Score.CompareTo(b.Score);
                                            }
                                            );
                                            itemsNearPlayer.Reverse();

                                            LeaderboardUIController.Instance.ListRows[3].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 5), itemsNearPlayer[0].Name);
                                            LeaderboardUIController.Instance.ListRows[3].ScoreText.text = itemsNearPlayer[0].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[3].ID = itemsNearPlayer[0].ID;

                                            LeaderboardUIController.Instance.ListRows[4].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 4), itemsNearPlayer[1].Name);
                                            LeaderboardUIController.Instance.ListRows[4].ScoreText.text = itemsNearPlayer[1].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[4].ID = itemsNearPlayer[1].ID;

                                            LeaderboardUIController.Instance.ListRows[5].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 3), itemsNearPlayer[2].Name);
                                            LeaderboardUIController.Instance.ListRows[5].ScoreText.text = itemsNearPlayer[2].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[5].ID = itemsNearPlayer[2].ID;

                                            LeaderboardUIController.Instance.ListRows[6].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 2), itemsNearPlayer[3].Name);
                                            LeaderboardUIController.Instance.ListRows[6].ScoreText.text = itemsNearPlayer[3].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[6].ID = itemsNearPlayer[3].ID;

                                            LeaderboardUIController.Instance.ListRows[7].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 1), itemsNearPlayer[4].Name);
                                            LeaderboardUIController.Instance.ListRows[7].ScoreText.text = itemsNearPlayer[4].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[7].ID = itemsNearPlayer[4].ID;
                                            break;

                                        // The player is 4th. The player goes in row 3 with rank 4,
                                        // followed by four entries ranked 5 to 8.
                                        case 1:
                                            itemsNearPlayer.Sort(
                                            delegate (LeaderboardItem a, LeaderboardItem b) {
                                                return a.Score.CompareTo(b.Score);
                                            }
                                            );
                                            itemsNearPlayer.Reverse();

                                            LeaderboardUIController.Instance.ListRows[3].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank), UserName);
                                            LeaderboardUIController.Instance.ListRows[3].ScoreText.text = UserScore.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[3].ID = UserID;

                                            LeaderboardUIController.Instance.ListRows[4].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 1), itemsNearPlayer[0].Name);
                                            LeaderboardUIController.Instance.ListRows[4].ScoreText.text = itemsNearPlayer[0].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[4].ID = itemsNearPlayer[0].ID;

                                            LeaderboardUIController.Instance.ListRows[5].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 2), itemsNearPlayer[1].Name);
                                            LeaderboardUIController.Instance.ListRows[5].ScoreText.text = itemsNearPlayer[1].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[5].ID = itemsNearPlayer[1].ID;

                                            LeaderboardUIController.Instance.ListRows[6].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 3), itemsNearPlayer[2].Name);
                                            LeaderboardUIController.Instance.ListRows[6].ScoreText.text = itemsNearPlayer[2].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[6].ID = itemsNearPlayer[2].ID;

                                            LeaderboardUIController.Instance.ListRows[7].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 4), itemsNearPlayer[3].Name);
                                            LeaderboardUIController.Instance.ListRows[7].ScoreText.text = itemsNearPlayer[3].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[7].ID = itemsNearPlayer[3].ID;
                                            break;

                                        // The player is 5th. One entry ranked 4 goes in row 3, the
                                        // player in row 4, then three entries ranked 6 to 8.
                                        case 2:
                                            itemsNearPlayer.Sort(
                                            delegate (LeaderboardItem a, LeaderboardItem b) {
                                                return a.Score.CompareTo(b.Score);
                                            }
                                            );
                                            itemsNearPlayer.Reverse();

                                            LeaderboardUIController.Instance.ListRows[3].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 1), itemsNearPlayer[0].Name);
                                            LeaderboardUIController.Instance.ListRows[3].ScoreText.text = itemsNearPlayer[0].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[3].ID = itemsNearPlayer[0].ID;

                                            LeaderboardUIController.Instance.ListRows[4].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank), UserName);
                                            LeaderboardUIController.Instance.ListRows[4].ScoreText.text = UserScore.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[4].ID = UserID;

                                            LeaderboardUIController.Instance.ListRows[5].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 1), itemsNearPlayer[1].Name);
                                            LeaderboardUIController.Instance.ListRows[5].ScoreText.text = itemsNearPlayer[1].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[5].ID = itemsNearPlayer[1].ID;

                                            LeaderboardUIController.Instance.ListRows[6].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 2), itemsNearPlayer[2].Name);
                                            LeaderboardUIController.Instance.ListRows[6].ScoreText.text = itemsNearPlayer[2].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[6].ID = itemsNearPlayer[2].ID;

                                            LeaderboardUIController.Instance.ListRows[7].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 3), itemsNearPlayer[3].Name);
                                            LeaderboardUIController.Instance.ListRows[7].ScoreText.text = itemsNearPlayer[3].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[7].ID = itemsNearPlayer[3].ID;
                                            break;

                                        // The player is third from the bottom. Three entries come
                                        // above, the player goes in row 6, and one entry ranked
                                        // PlayerRank+1 goes in row 7.
                                        case 3:
                                            itemsNearPlayer.Sort(
                                            delegate (LeaderboardItem a, LeaderboardItem b) {
                                                return a.Score.CompareTo(b.Score);
                                            }
                                            );
                                            itemsNearPlayer.Reverse();

                                            LeaderboardUIController.Instance.ListRows[3].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 3), itemsNearPlayer[0].Name);
                                            LeaderboardUIController.Instance.ListRows[3].ScoreText.text = itemsNearPlayer[0].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[3].ID = itemsNearPlayer[0].ID;

                                            LeaderboardUIController.Instance.ListRows[4].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 2), itemsNearPlayer[1].Name);
                                            LeaderboardUIController.Instance.ListRows[4].ScoreText.text = itemsNearPlayer[1].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[4].ID = itemsNearPlayer[1].ID;

                                            LeaderboardUIController.Instance.ListRows[5].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 1), itemsNearPlayer[2].Name);
                                            LeaderboardUIController.Instance.ListRows[5].ScoreText.text = itemsNearPlayer[2].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[5].ID = itemsNearPlayer[2].ID;

                                            LeaderboardUIController.Instance.ListRows[6].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank), UserName);
                                            LeaderboardUIController.Instance.ListRows[6].ScoreText.text = UserScore.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[6].ID = UserID;

                                            LeaderboardUIController.Instance.ListRows[7].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 1), itemsNearPlayer[3].Name);
                                            LeaderboardUIController.Instance.ListRows[7].ScoreText.text = itemsNearPlayer[3].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[7].ID = itemsNearPlayer[3].ID;
                                            break;

                                        // The player is second from the bottom. Four entries
                                        // ranked PlayerRank-4 to PlayerRank-1 come first, and the
                                        // player goes in row 7, just above the last place in row
                                        // 8.
                                        case 4:
                                            itemsNearPlayer.Sort(
                                            delegate (LeaderboardItem a, LeaderboardItem b) {
                                                return a.Score.CompareTo(b.Score);
                                            }
                                            );
                                            itemsNearPlayer.Reverse();

                                            LeaderboardUIController.Instance.ListRows[3].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 4), itemsNearPlayer[0].Name);
                                            LeaderboardUIController.Instance.ListRows[3].ScoreText.text = itemsNearPlayer[0].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[3].ID = itemsNearPlayer[0].ID;

                                            LeaderboardUIController.Instance.ListRows[4].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 3), itemsNearPlayer[1].Name);
                                            LeaderboardUIController.Instance.ListRows[4].ScoreText.text = itemsNearPlayer[1].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[4].ID = itemsNearPlayer[1].ID;

                                            LeaderboardUIController.Instance.ListRows[5].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 2), itemsNearPlayer[2].Name);
                                            LeaderboardUIController.Instance.ListRows[5].ScoreText.text = itemsNearPlayer[2].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[5].ID = itemsNearPlayer[2].ID;

                                            LeaderboardUIController.Instance.ListRows[6].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 1), itemsNearPlayer[3].Name);
                                            LeaderboardUIController.Instance.ListRows[6].ScoreText.text = itemsNearPlayer[3].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[6].ID = itemsNearPlayer[3].ID;

                                            LeaderboardUIController.Instance.ListRows[7].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank), UserName);
                                            LeaderboardUIController.Instance.ListRows[7].ScoreText.text = UserScore.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[7].ID = UserID;
                                            break;

                                        // The default case. Two entries come above, the player
                                        // goes in the middle row 5, and two entries come below.
                                        // For example, with PlayerRank 42, rows 3 to 7 show ranks
                                        // 40, 41, 42, 43 and 44.
                                        case 5:
                                            itemsNearPlayer.Sort(
                                            delegate (LeaderboardItem a, LeaderboardItem b) {
                                                return a.Score.CompareTo(b.Score);
                                            }
                                            );
                                            itemsNearPlayer.Reverse();

                                            LeaderboardUIController.Instance.ListRows[3].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 2), itemsNearPlayer[0].Name);
                                            LeaderboardUIController.Instance.ListRows[3].ScoreText.text = itemsNearPlayer[0].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[3].ID = itemsNearPlayer[0].ID;

                                            LeaderboardUIController.Instance.ListRows[4].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank - 1), itemsNearPlayer[1].Name);
                                            LeaderboardUIController.Instance.ListRows[4].ScoreText.text = itemsNearPlayer[1].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[4].ID = itemsNearPlayer[1].ID;

                                            LeaderboardUIController.Instance.ListRows[5].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank), UserName);
                                            LeaderboardUIController.Instance.ListRows[5].ScoreText.text = UserScore.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[5].ID = UserID;

                                            LeaderboardUIController.Instance.ListRows[6].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 1), itemsNearPlayer[2].Name);
                                            LeaderboardUIController.Instance.ListRows[6].ScoreText.text = itemsNearPlayer[2].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[6].ID = itemsNearPlayer[2].ID;

                                            LeaderboardUIController.Instance.ListRows[7].RankAndNameText.text = string.Format("{0}.{1}", (LeaderboardUIController.Instance.PlayerRank + 2), itemsNearPlayer[3].Name);
                                            LeaderboardUIController.Instance.ListRows[7].ScoreText.text = itemsNearPlayer[3].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[7].ID = itemsNearPlayer[3].ID;
                                            break;

                                        // The player is in the top three. Rows 3 to 7 get fixed
                                        // ranks 4 to 8 from five entries, and the player does not
                                        // appear in these rows.
                                        case 6:
                                            itemsNearPlayer.Sort(
                                            delegate (LeaderboardItem a, LeaderboardItem b) {
                                                return a.Score.CompareTo(b.Score);
                                            }
                                            );
                                            itemsNearPlayer.Reverse();

                                            LeaderboardUIController.Instance.ListRows[3].RankAndNameText.text = string.Format("{0}.{1}", 4, itemsNearPlayer[0].Name);
                                            LeaderboardUIController.Instance.ListRows[3].ScoreText.text = itemsNearPlayer[0].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[3].ID = itemsNearPlayer[0].ID;

                                            LeaderboardUIController.Instance.ListRows[4].RankAndNameText.text = string.Format("{0}.{1}", 5, itemsNearPlayer[1].Name);
                                            LeaderboardUIController.Instance.ListRows[4].ScoreText.text = itemsNearPlayer[1].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[4].ID = itemsNearPlayer[1].ID;

                                            LeaderboardUIController.Instance.ListRows[5].RankAndNameText.text = string.Format("{0}.{1}", 6, itemsNearPlayer[2].Name);
                                            LeaderboardUIController.Instance.ListRows[5].ScoreText.text = itemsNearPlayer[2].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[5].ID = itemsNearPlayer[2].ID;

                                            LeaderboardUIController.Instance.ListRows[6].RankAndNameText.text = string.Format("{0}.{1}", 7, itemsNearPlayer[3].Name);
                                            LeaderboardUIController.Instance.ListRows[6].ScoreText.text = itemsNearPlayer[3].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[6].ID = itemsNearPlayer[3].ID;

                                            LeaderboardUIController.Instance.ListRows[7].RankAndNameText.text = string.Format("{0}.{1}", 8, itemsNearPlayer[4].Name);
                                            LeaderboardUIController.Instance.ListRows[7].ScoreText.text = itemsNearPlayer[4].Score.ToString("N0", nfi);
                                            LeaderboardUIController.Instance.ListRows[7].ID = itemsNearPlayer[4].ID;
                                            break;
                                    }

                                    // Only this fully successful path hides the loading circle and
                                    // shows the rows.
                                    LeaderboardUIController.Instance.LoadingCircle.SetActive(false);
                                    LeaderboardUIController.Instance.SetRows(true);

                                    // Highlights the player's row by ID, so it works whichever of
                                    // rows 0 to 8 holds the player's ID.
                                    LeaderboardUIController.Instance.SelectUser(UserID);

                                    // Subscribers are told only after every request has succeeded
                                    // and every row is filled.
                                    OnDBDataLoaded();
                                }
                            }
                        }
                    }
                }
            }
        }

        // Any stored request error shows the error text and hides the loading circle. The success
        // path has already hidden the loading circle above.
        if (!string.IsNullOrEmpty(loadError))
        {
            LeaderboardUIController.Instance.ErrorText.SetActive(true);
            LeaderboardUIController.Instance.LoadingCircle.SetActive(false);
        }
    }
}
