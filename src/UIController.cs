using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD and the menu, game and end panels. ChangeUIState switches the game's state and shows that
/// state's panel: entering Game starts a run, entering GameEnd clears the field and fills the end
/// panel.
/// </summary>
public class UIController : MonoBehaviour
{
	public static UIController Instance;

	public enum HitDirection { Right, Left, Front, Back }

	public Transform VRCam;

	public int cDifficultyLvl;

	public GameObject MenuPanel;
	public GameObject GamePanel;
	public GameObject EndPanel;

	public Text PlayerHealthText;
	public Text PlayerScoreText;
	public Image HPBarImage;

	public GameObject BonusDamage;
	public GameObject BonusScore;
	public Image BonusDamageCircleImage;
	public Image BonusScoreCircleImage;
	public Text BonusDamageTimerText;
	public Text BonusScoreTimerText;

	/// <summary>
	/// One indicator per HitDirection, in its order.
	/// </summary>
	public GameObject[] HitIndicators;

	public Text EndScoreText;
	public Text EndKillsText;
	public Text EndRecordText;

	void Awake()
	{
		Instance = this.gameObject.GetComponent<UIController>();
	}

	public void SetPlayerHealth()
	{
		PlayerHealthText.text = GameController.Instance.PlayerHealth.ToString();
	}

	public void SetPlayerScore()
	{
		PlayerScoreText.text = GameController.Instance.GameSessionScore.ToString();
	}

	public void UpdateHPBar()
	{
		HPBarImage.fillAmount = (float)GameController.Instance.PlayerHealth / GameController.Instance.maxHealth;
	}

	/// <summary>
	/// Shows the indicator and plays its animation, whose end hides it again.
	/// </summary>
	public void ShowHit(HitDirection direction)
	{
		GameObject indicator = HitIndicators[(int)direction];
		indicator.SetActive(true);
		indicator.GetComponent<Animator>().SetTrigger("hit");
	}

	public void ChangeUIState(GameController.GameState newState)
	{
		GameController.Instance.CurrentGameState = newState;
		MenuPanel.SetActive(newState == GameController.GameState.MainMenu);
		GamePanel.SetActive(newState == GameController.GameState.Game);
		EndPanel.SetActive(newState == GameController.GameState.GameEnd);

		switch (newState)
		{
			case GameController.GameState.Game:
				GameController.Instance.StartNewGame();
				EnemySpawner.Instance.SetupSpawner(cDifficultyLvl);
				EnemySpawner.Instance.RestartSpawner();
				break;

			case GameController.GameState.GameEnd:
				GameController.Instance.KillAllMonsters();
				EndScoreText.text = GameController.Instance.GameSessionScore.ToString();
				EndKillsText.text = GameController.Instance.GetTotalSessionKills().ToString();
				EndRecordText.text = GameController.Instance.CheckForNewRecord() ? "New record!" : "";
				break;
		}
	}
}
