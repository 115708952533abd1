/*
 * Runs a leaderboard menu from player 0's Rewired input. The vertical axis moves the cursor
 * between the board row and the place row, the horizontal axis cycles the chosen board or place
 * option, and the page buttons change the page. Each change calls StartRanksLoad, which shows a
 * loading message and arms a one-second timer; when Update runs that timer down,
 * PopulateLeaderboard asks ServicesInterface for ranks. RanksFound takes an array of ranks and
 * fills the rank, name and score columns. Activate must be run as a coroutine to show the screen,
 * and Deactivate hides it and stops input handling.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardScreen : LanteRia.Singleton<LeaderboardScreen>
{

	[SerializeField] private Text selectionBoardText;
	[SerializeField] private Text selectionPlaceText;

	[SerializeField] private Text ranksText;
	[SerializeField] private Text namesText;
	[SerializeField] private Text scoresText;

	[SerializeField] private Color m_SelectionColor = Color.white;
	[SerializeField] private Color m_DeselectionColor = new Color(0.25f, 0.25f, 0.25f);

	[SerializeField] private OptionsScreen optionsScreen;

	[SerializeField] private RectTransform boardCursorRT;
	[SerializeField] private RectTransform placeCursorRT;
	[SerializeField] private RectTransform cursorTrans;

	/// <summary>
	/// The last* fields are compared after each step, so the Update* methods run only when a value
	/// has actually changed.
	/// </summary>
	private LeaderBoard currentBoard = LeaderBoard.SingleRun_Water;
	private LeaderBoard lastBoard;
	private PlaceOption currentPlaceOption = PlaceOption.TopPlaces;
	private PlaceOption lastPlaceOption = PlaceOption.TopPlaces;
	private Selection currentSelection = Selection.Board;
	private Selection lastSelection;

	private Rewired.Player m_RewiredPlayer = null;

	/// <summary>
	/// active gates all of Update. canSelectH and canSelectV require the axis to return below 0.5
	/// before another step, so holding a stick moves only one step.
	/// </summary>
	bool active = false;
	bool canSelectH;
	bool canSelectV;
	bool waitingForCallback = false;

	/// <summary>
	/// Every option or page change resets the timer to this value, so scrolling quickly sends a
	/// request only for the option where the input stops.
	/// </summary>
	const float SELECTION_TIME = 1f;
	float selectedTimer = 0;
	const float TIMEOUT_TIME = 3f;
	float timeoutTimer = 0;

	const string MOVE_VERT = "Move Vertical";
	const string MOVE_HOR = "Move Horizontal";

	private Tween cursorPunchTween = null;

	bool yourPlaceStarted = false;

	const int RANKS_PER_PAGE = 10;
	int currentPage = 0;

	enum Selection
	{
		Board,
		Place,
		Max
	}

	// Use this for initialization
	void Start()
	{
		m_RewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
		selectionBoardText.color = m_SelectionColor;
		selectionPlaceText.color = m_DeselectionColor;
		
		// The screen stays hidden until Activate enables it.
		gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update()
	{
		if (!active)
		{
			return;
		}

		if (selectedTimer > 0)
		{
			selectedTimer -= Time.deltaTime;
			if (selectedTimer <= 0)
			{
				PopulateLeaderboard();
				selectedTimer = 0;
			}
		}

		float vert = m_RewiredPlayer.GetAxisRaw(MOVE_VERT);
		// Selection clamps rather than wraps. Up from Board goes to -1 and is set back to Board,
		// and down past Place reaches Max and is set back to Place.
		if (vert != 0 && canSelectV == true)
		{
			if (vert > 0.5f)
			{
				currentSelection--;
				if (currentSelection < 0)
				{
					currentSelection = Selection.Board;
				}
			}
			else if (vert < -0.5f)
			{
				currentSelection++;
				if (currentSelection >= Selection.Max)
				{
					currentSelection = Selection.Place;
				}
			}

			if (lastSelection != currentSelection)
			{
				UpdateSelection();
			}

			lastSelection = currentSelection;
		}
		canSelectV = Mathf.Abs(vert) < 0.5f;

		float hor = m_RewiredPlayer.GetAxisRaw(MOVE_HOR);
		if (hor != 0 && canSelectH == true)
		{
			if (currentSelection == Selection.Board)
			{
				if (hor < -0.5f)
				{
					// Left below zero goes to Complete_RunTime, and right at or past MaxBoards
					// goes back to SingleRun_Water.
					currentBoard--;
					if (currentBoard < 0)
					{
						currentBoard = LeaderBoard.Complete_RunTime;
					}
				}
				else if (hor > 0.5f)
				{
					currentBoard++;
					if (currentBoard >= LeaderBoard.MaxBoards)
					{
						currentBoard = LeaderBoard.SingleRun_Water;
					}
				}

				if (lastBoard != currentBoard)
				{
					UpdateBoardOption();
				}

				lastBoard = currentBoard;
			}
			else if (currentSelection == Selection.Place)
			{
				if (hor < -0.5f)
				{
					// Left below zero goes to FriendsPlaces, and right at or past MaxOption goes
					// to YourPlace.
					currentPlaceOption--;
					if (currentPlaceOption < 0)
					{
						currentPlaceOption = PlaceOption.FriendsPlaces;
					}
				}
				else if (hor > 0.5f)
				{
					currentPlaceOption++;
					if (currentPlaceOption >= PlaceOption.MaxOption)
					{
						currentPlaceOption = PlaceOption.YourPlace;
					}
				}

				if (lastPlaceOption != currentPlaceOption)
				{
					UpdatePlaceOption();
				}

				lastPlaceOption = currentPlaceOption;
			}
		}
		canSelectH = Mathf.Abs(hor) < 0.5f;

		int pageDir = 0;
		if (m_RewiredPlayer.GetButtonDown("Leaderboard Page Prev"))
		{
			pageDir = -1;
		}
		else if (m_RewiredPlayer.GetButtonDown("Leaderboard Page Next"))
		{
			pageDir = 1;
		}

		if (pageDir != 0)
		{
			// The page is clamped at 0 but has no upper limit here. Each press restarts the
			// one-second delay before the request.
			currentPage += pageDir;
			if (currentPage < 0)
			{
				currentPage = 0;
			}
			StartRanksLoad();
		}
	}


	private void UpdateSelection()
	{
		// Passing false keeps the cursor's local coordinates, so it sits at the same spot under
		// the new row.
		cursorTrans.SetParent(currentSelection == Selection.Board ? boardCursorRT : placeCursorRT, false);

		// Completing a running punch first restores the original scale before the next punch
		// starts. SetUpdate(true) runs the tween independently of Time.timeScale.
		if (cursorPunchTween != null && cursorPunchTween.IsPlaying())
		{
			cursorPunchTween.Complete();
		}
		cursorPunchTween = cursorTrans.DOPunchScale(Vector2.one * 0.1f, 0.1f, RANKS_PER_PAGE, 1).SetUpdate(true);

		// lastSelection still holds the previous value here, because Update assigns it only after
		// this call.
		switch (lastSelection)
		{
			case Selection.Board:
				selectionBoardText.color = m_DeselectionColor;
				break;
			case Selection.Place:
				selectionPlaceText.color = m_DeselectionColor;
				break;
		}

		switch (currentSelection)
		{
			case Selection.Board:
				selectionBoardText.color = m_SelectionColor;
				break;
			case Selection.Place:
				selectionPlaceText.color = m_SelectionColor;
				break;
		}
	}

	private void UpdatePlaceOption()
	{
		// Switching the option resets to the first page and clears yourPlaceStarted, so the next
		// Your Rank request asks for the user's own ranks first.
		currentPage = 0;
		StartRanksLoad();

		cursorTrans.SetParent(placeCursorRT, false);
		cursorTrans.localPosition = Vector3.zero;
		yourPlaceStarted = false;

		switch (currentPlaceOption)
		{
			case PlaceOption.TopPlaces:
				selectionPlaceText.text = "Top Ranks";
				break;
			case PlaceOption.YourPlace:
				selectionPlaceText.text = "Your Rank";
				break;
			case PlaceOption.FriendsPlaces:
				selectionPlaceText.text = "Friend Ranks";
				break;
		}
	}

	private void UpdateBoardOption()
	{
		currentPage = 0;
		StartRanksLoad();

		yourPlaceStarted = false;

		cursorTrans.SetParent(boardCursorRT, false);
		cursorTrans.localPosition = Vector3.zero;

		switch (currentBoard)
		{
			case LeaderBoard.SingleRun_Water:
				selectionBoardText.text = "Single Run Water";
				break;
			case LeaderBoard.SingleRun_DragonKills:
				selectionBoardText.text = "Single Run Dragon Kills";
				break;
			case LeaderBoard.Total_DragonKills:
				selectionBoardText.text = "Total Dragon Kills";
				break;
			case LeaderBoard.Complete_RunTime:
				selectionBoardText.text = "Complete Run Time";
				break;
		}
	}

	private void StartRanksLoad()
	{
		selectedTimer = SELECTION_TIME;
		namesText.text = "Loading Leaderboards...";
		ranksText.text = string.Empty;
		scoresText.text = string.Empty;
	}

	private void PopulateLeaderboard()
	{
		waitingForCallback = true;

		switch (currentPlaceOption)
		{
			case PlaceOption.YourPlace:
				// The first request after a reset fetches the user's own ranks. Later page changes
				// fetch plain ranges counted from the top.
				if (yourPlaceStarted)
				{
					// Ranks are 1-based and the page is 0-based. For example, page 2 gives start =
					// 1 + 2*10 = 21, which requests ranks 21 to 30.
					uint start = (uint)(1 + (currentPage * RANKS_PER_PAGE));
					ServicesInterface.Instance.GetRangeOfRanks(currentBoard, start, (uint)RANKS_PER_PAGE);
				}
				else
				{
					yourPlaceStarted = true;
					ServicesInterface.Instance.GetUsersRanks(currentBoard);
				}
				break;
			case PlaceOption.TopPlaces:
				uint s = (uint)(1 + (currentPage * RANKS_PER_PAGE));
				ServicesInterface.Instance.GetRangeOfRanks(currentBoard, s, (uint)RANKS_PER_PAGE);
				yourPlaceStarted = false;
				break;
			case PlaceOption.FriendsPlaces:
				ServicesInterface.Instance.GetFriendsRanks(currentBoard);
				yourPlaceStarted = false;
				break;
		}
	}

	/// <summary>
	/// Both Update* calls reset the page and start a load. UpdateSelection runs on the following
	/// frame, after the object has been enabled; since both selection fields are Board, it only
	/// highlights the board text.
	/// </summary>
	public IEnumerator Activate()
	{
		if (SteamManager.UseSteam)
		{
			SteamManager.m_Stats.RequestStats();
		}

		gameObject.SetActive(true);
		active = true;
		UpdatePlaceOption();
		UpdateBoardOption();
		lastSelection = Selection.Board;
		currentSelection = Selection.Board;
		yield return null;
		UpdateSelection();
	}

	public void Deactivate()
	{
		active = false;

		gameObject.SetActive(false);
	}

	public void RanksFound(UseableRankInfo[] _ranks)
	{
		waitingForCallback = false;

		// A null or empty array shows "No Ranks Found". Entries with an empty userName are
		// skipped, and if every entry is skipped, a network error message replaces the columns.
		if (_ranks == null || _ranks.Length == 0)
		{
			namesText.text = "No Ranks Found";
			ranksText.text = string.Empty;
			scoresText.text = string.Empty;
			return;
		}

		namesText.text = string.Empty;
		ranksText.text = string.Empty;
		scoresText.text = string.Empty;

		bool noNames = true;

		for (int i = 0; i < _ranks.Length; i++)
		{
			UseableRankInfo rank = _ranks[i];
			if (rank.userName == string.Empty)
			{
				continue;
			}

			noNames = false;
			ranksText.text += rank.rank.ToString() + "\n";
			namesText.text += rank.userName + "\n";
			if (currentBoard == LeaderBoard.SingleRun_Water)
			{
				// Water scores are stored in thousandths. For example, 12340 shows as "12.34 L"
				// and 500 as "0.5 L", because "#0.##" drops trailing zeros.
				float dist = ((float)rank.score / 1000.0f);
				scoresText.text += dist.ToString("#0.##") + " L\n";
			}
			else if (currentBoard == LeaderBoard.Complete_RunTime)
			{
				scoresText.text += ConvertToTime(rank.score) + "\n";
			}
			else if (currentBoard == LeaderBoard.SingleRun_DragonKills ||
				currentBoard == LeaderBoard.Total_DragonKills)
			{
				scoresText.text += rank.score + "\n";
			}
		}

		if (noNames)
		{
			namesText.text = "A network error has occurred.";
			ranksText.text = string.Empty;
			scoresText.text = string.Empty;
		}
	}

	/// <summary>
	/// Converts score in seconds to hh:mm:ss time
	/// </summary>
	static public string ConvertToTime(long _score)
	{
		/*
                     * if hour is 0, make string xx:yy
                     * if hour > 0, make string hh:xx:yy
                     * 
                     * modulus 60
                     */
		string newString = string.Empty;
		// For example, 3725 gives 1 hour, 2 minutes and 5 seconds, shown as "1:02:05". Minutes are
		// padded only when hours are shown, so 125 gives "2:05".
		long seconds = _score % 60;
		long minutes = (_score / 60) % 60;
		long hours = _score / (60 * 60);

		string sec = seconds < 10 ? "0" + seconds : seconds.ToString();

		string min = hours > 0 ?
			minutes < 10 ? "0" + minutes : minutes.ToString() :
			minutes.ToString();

		newString = hours > 0 ? hours + ":" : string.Empty;
		newString += min + ":" + sec;

		return newString;
	}
}
