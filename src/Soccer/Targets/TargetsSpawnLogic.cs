/*
 * Decides what targets appear on a 5-by-3 goal grid and where they go. It keeps a counter per cell
 * in cells (index row * 5 + column): spawns raise the counters, while destructions, barrier
 * removal and quitting lower or clear them. Initialize seeds the shared System.Random, builds and
 * shuffles a bag of spawn-group ids and starts spawnTargetCoroutine; OnTargetDrestroyed frees the
 * target's cells, remembers its position and starts the coroutine again. The coroutine waits for
 * the shot to end, then spawnNewTargets picks a count, spawnTargetWave prepares entries through
 * getNextSpawnableTargetData, may turn some into movers, and passes them to
 * TargetsManager.showTarget. Outside practice and AI matches the active targets are then converted
 * to soccer.target messages for the server. Initialize must run first, because rng, the bag and
 * the last-destroyed arrays are created there.
 */
using UnityEngine;
using System.Collections.Generic;
using DALTETEC.Core;
using Soccer;

namespace Soccer.Targets
{
	/// <summary>
	/// Declares no base class, so it cannot run coroutines itself; they are started on the
	/// TargetsManager passed in.
	/// </summary>
	public class TargetsSpawnLogic
	{
		/// <summary>
		/// Column.Count (5) is both the loop bound and the "no cell" sentinel in the last-destroyed
		/// column arrays.
		/// </summary>
		public enum Column
		{
			_1 = 0,
			_2,
			_3,
			_4,
			_5,
			Count
		}

		/// <summary>
		/// Row.Count (3) is both the loop bound and the "no cell" sentinel for rows; Low has the
		/// smallest anchor y.
		/// </summary>
		public enum Row
		{
			Low = 0,
			Mid,
			High,
			Count
		}
	
		/// <summary>
		/// Length of the shuffled bag of group ids read by getNextSpawnableTargetData.
		/// </summary>
		const int kRandomBucketSize = 20;

		/// <summary>
		/// Both groups are at 50 percent, so Initialize stores 10 ids of each in the 20-slot bag,
		/// and each pass through the bag draws the two groups equally often.
		/// </summary>
		internal static TargetsSpawnGroup[] spawnGroups = new TargetsSpawnGroup[]
		{
			new TargetsSpawnGroup() { types = new TargetType[] { TargetType.Bullseye }, percentage = 50 },
			new TargetsSpawnGroup() { types = new TargetType[] { TargetType.TopLeftAngle, TargetType.TopRightAngle }, percentage = 50 }
		};

		/// <summary>
		/// Only its types are read, and only while useAnimatedTargets is set; this replaces the bag
		/// draw.
		/// </summary>
		internal static TargetsSpawnGroup animatedSpawnGroup = new TargetsSpawnGroup() { types = new TargetType[] { TargetType.AnimatedBullseye }, percentage = 50 };

		/// <summary>
		/// Weights read by DefineMovingTargetsAmount when no wall is used; see that method for how
		/// they map to mover counts.
		/// </summary>
		float[] kMovingTargetsChance = new float[] { 10.0f, 10.0f, 65.0f, 15.0f };
		float[] kMovingTargetsChanceWall = new float[] { 15.0f, 35.0f, 35.0f, 15.0f };
		/// <summary>
		/// kSpeedSlow and kSpeedFast are both 0.5, so every mover gets speed 0.5 whichever branch
		/// is taken.
		/// </summary>
		const float kSpeedSlow = 0.5f;
		const float kSpeedFast = 0.5f;
		const int kFastSpeedPerc = 20;
		const int kHorizontalMovementPerc = 50;
		/// <summary>
		/// Upper bound on movers alive at once, checked on entry to calculatemovabletargets.
		/// </summary>
		const int kMaxNumberOfMovable = 3;
		/// <summary>
		/// Bag of group indices plus the next read position; it is reshuffled each time the
		/// position reaches kRandomBucketSize.
		/// </summary>
		int[] randomTargets = new int[kRandomBucketSize];
		int randomTargetsOffset;
		[System.NonSerialized]
		public int[] cells = new int[15];
		bool isFirstSpawn = true;
		/// <summary>
		/// Created in Initialize from the match seed, so the same seed and the same order of calls
		/// give the same draws.
		/// </summary>
		System.Random rng;

		/// <summary>
		/// Scratch buffer with 8 slots, filled by GetActiveTargets when server messages are built;
		/// targetsToSend is cleared and reused on each send.
		/// </summary>
		TargetBase[] targetsList = new TargetBase[8];
		List<soccer.target> targetsToSend = new List<soccer.target>(8);

		[System.NonSerialized]
		public bool useAnimatedTargets;
		[System.NonSerialized]
		public List<string> animatedTargetsPattern;
		[System.NonSerialized]
		public List<float> animatedTargetsSpeeds;
		/// <summary>
		/// Grows by one for every prepared target, so successive targets cycle through the
		/// animation names and speeds.
		/// </summary>
		[System.NonSerialized]
		public int patternAnimIndex;
		[System.NonSerialized]
		public int animatedTargetLifes;
		/// <summary>
		/// Set by addBarrierBlock so that removeBarrierBlock releases the block at most once.
		/// </summary>
		bool hasBerrierBlock;

		int nextUniqueId;
		int aliveTargetsCount;
		/// <summary>
		/// Set by each spawnNewTargets call for use by the next one: a spawn happens only when the
		/// live count is at most this value.
		/// </summary>
		int respawnAt;
		/// <summary>
		/// Movers currently alive; raised in calculatemovabletargets and lowered in
		/// OnTargetDrestroyed.
		/// </summary>
		int movableCount;
		/// <summary>
		/// Two-entry arrays of recently destroyed positions; fillFreePositions excludes each (row,
		/// column) pair.
		/// </summary>
		int[] lastDestroyedTargetColumns;
		int[] lastDestroyedTargetRows;
		/// <summary>
		/// Sized to hold every grid cell, which is the most fillFreePositions can write.
		/// </summary>
		DALTETECTuple<Column, Row>[] freePositions = new DALTETECTuple<Column, Row>[(int)Column.Count * (int)Row.Count];
		SpawnableTargetData[] spawnableTargetDatas;
		TargetsManager.SpawningLogic spawnType;
		// this function gives the anchor position of the cell depending on target type
		public Vector2 getCellAnchorPosition(Column column, Row row, TargetType targetType)
		{
			// Returns the anchor position for a cell. For Bullseye, Mid and Low use x = -0.405 +
			// 0.2025 * column (column 0 gives -0.405, column 4 gives 0.405), and High uses -0.4 +
			// 0.2 * column; both give 0 at column 2. Half bullseyes use the 0.2 spacing with y
			// fixed at 0 or 1.
			switch (targetType)
			{
				case TargetType.Bullseye:
				{
					// This value is overwritten in every row case; a Bullseye row outside the
					// three reaches the break and ends up returning Vector2.zero.
					float xValue = -0.405f + 0.2025f * (int)column;

					switch (row)
					{
						case Row.High:
						{
							xValue = -0.4f + 0.2f * (int)column;
							return new Vector2(xValue, 0.755f);
						}
						case Row.Mid:
						{
							xValue = -0.405f + 0.2025f * (int)column;
							return new Vector2(xValue, 0.54f);
						}
						case Row.Low:
						{
							xValue = -0.405f + 0.2025f * (int)column;
							return new Vector2(xValue, 0.28f);
						}
					}
				}
				break;
				case TargetType.HalfBullseyeBottom:
				{
					float xValue = -0.4f + 0.2f * (int)column;
					return new Vector2(xValue, 0.0f);
				}
				case TargetType.HalfBullseyeTop:
				{
					float xValue = -0.4f + 0.2f * (int)column;
					return new Vector2(xValue, 1.0f);
				}
				// Corner types ignore the cell and anchor at zero.
				case TargetType.TopLeftAngle:
				case TargetType.TopRightAngle:
				{
					return Vector2.zero;
				}
			}

			return Vector2.zero;
		}

		// this function determines whether a target can spawn on a particular cell or not
		int fillFreePositions(TargetType targetType)
		{
			// Writes into freePositions every cell whose column and row bits are set in the type's
			// validColumns and validRows masks (bit n means index n), whose counter is 0, and
			// which matches neither last-destroyed pair. Returns the count written, from 0 to 15.
			// Example: validColumns 0b00110 admits only columns 1 and 2.
			TargetsSpawnData spawnData = TargetBase.GetTypeData(targetType).spawnData;

			int freeCellsLength = 0;

			for (Column column = Column._1; column < Column.Count; column += 1)
			{
				for (Row row = Row.Low; row < Row.Count; row += 1)
				{
					int columnBit = (1 << (int)column);

					if (columnBit == (columnBit & spawnData.validColumns))
					{
						int rowBit = (1 << (int)row);

						if (rowBit == (rowBit & spawnData.validRows))
						{
							if (cells[(int)row * 5 + (int)column] == 0)
							{
								// A sentinel of Row.Count or Column.Count matches no real cell, so
								// the arrays set in Initialize exclude nothing.
								if ((int)row != lastDestroyedTargetRows[0] || (int)column != lastDestroyedTargetColumns[0])
								{
									if ((int)row != lastDestroyedTargetRows[1] || (int)column != lastDestroyedTargetColumns[1])
									{
										freePositions[freeCellsLength++] = new DALTETECTuple<Column, Row>(column, row);
									}
								}
							}
						}
					}
				}
			}

			return freeCellsLength;
		}

		/// <summary>
		/// Raises by one each cell covered by the type: the start is shifted by cellOffsetX/Y, the
		/// extent is cellsWidth by cellsHeight, and the result is clipped to the grid. Example:
		/// column 4 with offset 0 and width 2 gives columnTo 6, clipped to 5, so only column 4 is
		/// counted. Animated targets take no cells.
		/// </summary>
		void onTargetSpawnedFillMatrix(Column column, Row row, TargetTypeData target)
		{
			if (target.classType == TargetClass.Animated)
				return;

			TargetsSpawnData spawnData = target.spawnData;
			int column_ = (int)column;
			int row_ = (int)row;

			column_ += spawnData.cellOffsetX;
			row_ += spawnData.cellOffsetY;

			int columnTo = column_ + spawnData.cellsWidth;
			int rowTo = row_ + spawnData.cellsHeight;

			column_ = Mathf.Max(0, column_);
			row_ = Mathf.Max(0, row_);

			columnTo = Mathf.Min(columnTo, (int)Column.Count);
			rowTo = Mathf.Min(rowTo, (int)Row.Count);

			// r walks columns and c walks rows despite the letters; the index c * 5 + r is still
			// row * 5 + column.
			for (int r = column_; r < columnTo; r++)
			{
				for (int c = row_; c < rowTo; ++c)
				{
					int cIndex = c * 5 + r;
					cells[cIndex]++;
				}
			}
		}

		/// <summary>
		/// True when any cell counter is at or below 0; this says nothing about whether a given
		/// type's masks allow that cell.
		/// </summary>
		bool checkFreeMatrixSpace()
		{
			bool isFree = false;

			for (int i = 0; i < cells.Length; i++)
			{
				if (cells[i] <= 0)
				{
					isFree = true;
					break;
				}
			}

			return isFree;
		}

		/// <summary>
		/// Creates a live target from one prepared entry through showTarget, using the data type
		/// for its class. Each target takes the next nextUniqueId and the current match time.
		/// Afterwards the cell and move distances are copied onto the target so that
		/// OnTargetDrestroyed releases the same cells.
		/// </summary>
		void spawnTarget(TargetsManager targetsMananger, SpawnableTargetData SPdata)
		{
			TargetBase target = null;

			switch (SPdata.targetClass)
			{
				case TargetClass.Static:
				{
					target = targetsMananger.showTarget(new FixedTargetData()
					{
						id = nextUniqueId++,
						spawnTime = Manager<GameplayManager>.Get().GetMatchTime(),
						targetType = SPdata.targetType
					});

				}
				break;

				case TargetClass.Placeable:
				{
					target = targetsMananger.showTarget(new PlaceableTargetData()
					{
						id = nextUniqueId++,
						spawnTime = Manager<GameplayManager>.Get().GetMatchTime(),
						targetType = SPdata.targetType,
						goalPosition = getCellAnchorPosition((Column)SPdata.column, (Row)SPdata.row, SPdata.targetType)
					});

				}
				break;

				case TargetClass.Movable:
				{
					target = targetsMananger.showTarget(new MovableTargetData()
					{
						id = nextUniqueId++,
						spawnTime = Manager<GameplayManager>.Get().GetMatchTime(),
						targetType = SPdata.targetType,
						goalStartPosition = getCellAnchorPosition((Column)SPdata.column, (Row)SPdata.row, SPdata.targetType),
						goalEndPosition = getCellAnchorPosition((Column)(SPdata.column + SPdata.moveXDistance), (Row)(SPdata.row + SPdata.moveYdistance), SPdata.targetType),
						speed = SPdata.outSpeed,
						moveXDistance = SPdata.moveXDistance,
						moveYDistance = SPdata.moveYdistance
					});
				}
				break;

				case TargetClass.Animated:
				{
					target = targetsMananger.showTarget(new AnimatedTargetData()
					{
						id = nextUniqueId++,
						spawnTime = Manager<GameplayManager>.Get().GetMatchTime(),
						targetType = SPdata.targetType,
						speed = SPdata.animSpeed,
						startOffset = Random.Range(0.0f, 0.35f),
						lifes = SPdata.lifesCount,
						animName = SPdata.animName
					});
				}
				break;
			}

			// Cell data is copied only when showTarget returned a target.
			if (target != null)
			{
				target.cellColumn = (Column)SPdata.column;
				target.cellRow = (Row)SPdata.row;
				target.moveDistance = SPdata.moveXDistance;
				target.moveYDistance = SPdata.moveYdistance;
			}
		}

		/// <summary>
		/// Draws 0..99 and maps it through cumulative sectors. sectorBounds[0] stays 0 because the
		/// inner loop does not run for i = 0, so each i &gt;= 1 gets a sector of width chance[i].
		/// Without a wall: [0,10) gives 1, [10,75) gives 2, [75,90) gives 3, and 90..99 matches
		/// nothing and returns 0. With the wall table, 1 and 2 get 35 each, 3 gets 15 and 0 gets
		/// the remaining 15.
		/// </summary>
		int DefineMovingTargetsAmount()
		{
			int rand = rng.Next(0, 100);
			int amount = 0;
			float[] movingTargetsChance;

			if (Manager<GameplayManager>.Get().GetStateData().useWall)
			{
				movingTargetsChance = kMovingTargetsChanceWall;
			}
			else
			{
				movingTargetsChance = kMovingTargetsChance;
			}

			float[] sectorBounds = new float[movingTargetsChance.Length];

			for (int i = 0; i < movingTargetsChance.Length; i++)
			{
				for (int j = 0; j < i; j++)
				{
					// Only the last pass (j = i - 1) counts, setting chance[i] plus the previous
					// bound.
					sectorBounds[i] = movingTargetsChance[i] + sectorBounds[j];
				}

				float lowBound = (i <= 0 ? 0 : sectorBounds[i - 1]);
				float upBound = sectorBounds[i];

				if (rand >= lowBound && rand < upBound)
				{
					amount = i;
					break;
				}
			}

			return amount;
		}

		/// <summary>
		/// Turns enabled Movable entries of this wave into movers until movableCount, which
		/// includes movers already alive, reaches movingAmount. movingAmount is at most 3, equal to
		/// kMaxNumberOfMovable, so the cap holds here too. Each entry tries one axis (a draw of
		/// 0..50 out of 0..99 gives horizontal, 51%) and falls back to the other axis if the first
		/// gave no distance.
		/// </summary>
		void calculatemovabletargets()
		{
			// getting random number to define how many targets will be moving
			// if number equal to 0 then there will be static targets only
			int movingAmount = DefineMovingTargetsAmount();

			// checking hodw many movable targets we already have
			// if movingAmount equal ot 0 or we have more then then we have or our limit then return
			if ((movingAmount == 0) || (movableCount >= kMaxNumberOfMovable))
				return;

			// try to add at least 1 movable target
			for (int i = 0; i < spawnableTargetDatas.Length; i++)
			{
				// The helpers write to spawnableTargetDatas[i], so the distance checks below read
				// the array entry rather than spawnable.
				SpawnableTargetData spawnable = spawnableTargetDatas[i];

				// skip if not movable mtarget or if we have enough movbale targets
				if ((spawnable.targetClass != TargetClass.Movable) || (movableCount >= movingAmount) || !spawnable.enabled)
					continue;

				// getting random number to define movement direction : horizontal or vertical
				if (rng.Next(0, 100) <= kHorizontalMovementPerc)
				{
					// horizontal
					addHorizontalMovement(spawnable, i);

					if (spawnableTargetDatas[i].moveXDistance == 0)
					{
						addVerticalMovement(spawnable, i);
					}
				}
				else
				{
					// vertical
					addVerticalMovement(spawnable, i);

					if (spawnableTargetDatas[i].moveYdistance == 0)
					{
						addHorizontalMovement(spawnable, i);
					}
				}

				if ((spawnableTargetDatas[i].moveYdistance != 0) || (spawnableTargetDatas[i].moveXDistance != 0))
				{
					movableCount++;

					float newSpeed = kSpeedSlow;

					// The draw is made even though both speeds are equal, so later draws stay in
					// the same sequence.
					if (rng.Next(0, 100) <= kFastSpeedPerc)
					{
						newSpeed = kSpeedFast;
					}


					spawnableTargetDatas[i].outSpeed = newSpeed;
					spawnableTargetDatas[i].direction = 1;
				}
			}
		}

		/// <summary>
		/// Extends the path sideways by up to two free cells (moveXDistance stops growing at 2),
		/// right first and then left, marking each added cell through onTargetSpawnedFillMatrix.
		/// Going left also moves the start column, so column stays the leftmost cell. Example: at
		/// column 2 with column 3 free and column 4 taken, the right pass gives 1; if column 1 is
		/// free, the left pass moves the start to 1 with distance 2, spanning columns 1 to 3.
		/// </summary>
		private void addHorizontalMovement(SpawnableTargetData data, int i)
		{
			int row = data.row;

			int columnTo = data.column;
			int columnFrom = data.column;

			int index = row * 5 + (++columnTo);
			// columnTo < 5 is tested first, so an index built for column 5 is never read; the same
			// holds for column -1 in the left loop.
			while (columnTo < 5 && cells[index] <= 0 && spawnableTargetDatas[i].moveXDistance <= 1)
			{
				spawnableTargetDatas[i].moveXDistance++;
				onTargetSpawnedFillMatrix((Column)columnTo, (Row)row, data.typedata);
				index = row * 5 + (++columnTo);
			}

			index = row * 5 + (--columnFrom);
			while (columnFrom >= 0 && cells[index] <= 0 && spawnableTargetDatas[i].moveXDistance <= 1)
			{
				spawnableTargetDatas[i].column--;
				spawnableTargetDatas[i].moveXDistance++;
				onTargetSpawnedFillMatrix((Column)columnFrom, (Row)row, data.typedata);
				index = row * 5 + (--columnFrom);
			}
		}

		/// <summary>
		/// Extends the path up and then down through cells whose counter is at most 1, so a
		/// vertical mover may cross a cell held by one other target. Only the three rows limit it,
		/// so the distance reaches at most 2. Cells at 0 are raised directly here, not through
		/// onTargetSpawnedFillMatrix. Example: at row 1 with row 2 at 1 and row 0 at 0, the result
		/// is distance 2, row 0, and row 0 set to 1.
		/// </summary>
		private void addVerticalMovement(SpawnableTargetData data, int i)
		{
			int column = data.column;

			int rowTo = data.row;
			int rowFrom = data.row;

			int index = (++rowTo) * 5 + column;
			while (rowTo < 3 && cells[index] <= 1)
			{
				spawnableTargetDatas[i].moveYdistance++;
				if (cells[index] <= 0)
				{
					cells[index] += 1;
				}
				index = (++rowTo) * 5 + column;
			}

			index = (--rowFrom) * 5 + column;
			while (rowFrom >= 0 && cells[index] <= 1) // 2 bullseyes are overlaping
			{
				spawnableTargetDatas[i].row--;
				spawnableTargetDatas[i].moveYdistance++;
				if (cells[index] <= 0)
				{
					cells[index] += 1;
				}
				index = (--rowFrom) * 5 + column;
			}
		}

		/// <summary>
		/// Fills slot idexArray with a type and a free cell, marks the cells and enables the slot.
		/// Returns false if no cell counter is 0 or if kHorizontalMovementPerc (50) attempts pass
		/// without finding a type that fits.
		/// </summary>
		bool getNextSpawnableTargetData(int idexArray)
		{
			SpawnableTargetData data = new SpawnableTargetData();

			int typeIndex = 0;
			int freeCellsLength = 0;

			TargetType[] group = spawnGroups[0].types;

			int iterations = 0;

			while (freeCellsLength == 0 && iterations < kHorizontalMovementPerc)
			{
				if (!checkFreeMatrixSpace())
				{
					Debug.LogError("NO MORE FREE SPACE");
					return false;
				}

				iterations++;

				// When the read position reaches 20, the bag gets a Fisher-Yates shuffle and
				// restarts, so each pass yields every stored id once.
				int groupTypeID = randomTargets[randomTargetsOffset++];

				if (randomTargetsOffset == kRandomBucketSize)
				{
					for (int j = kRandomBucketSize; j > 1; j--)
					{
						int swapId = rng.Next(j);
						int temp = randomTargets[swapId];
						randomTargets[swapId] = randomTargets[j - 1];
						randomTargets[j - 1] = temp;
					}

					randomTargetsOffset = 0;
				}

				group = useAnimatedTargets ? animatedSpawnGroup.types : spawnGroups[groupTypeID].types;
				int groupLength = group.Length;
				// Types are tried round-robin from a random start, for example 1 then 0 in a group
				// of two, so each type gets one try before a new group is drawn.
				int groupStartID = rng.Next(0, groupLength);

				int offset = 0;
				typeIndex = groupStartID;
				do
				{
					typeIndex = (groupStartID + offset) % groupLength;
					freeCellsLength = fillFreePositions(group[typeIndex]);
					offset++;
				}
				while (freeCellsLength == 0 && offset < groupLength);
			}

			if (iterations >= kHorizontalMovementPerc)
			{
				Debug.LogError("ERROR SPAWN LOGIC 01");
				return false;
			}

			// Picks uniformly among the free cells that fillFreePositions just wrote.
			DALTETECTuple<Column, Row> freeCell = freePositions[rng.Next(0, freeCellsLength)];

			int direction = 0;
			int moveXDistance = 0;
			float outSpeed = 0.0f;
			Column column = freeCell.First;
			Row row = freeCell.Second;
			TargetType targetType = group[typeIndex];
			TargetClass targetClass = TargetClass.Static;
			TargetTypeData targetData = TargetBase.GetTypeData(targetType);

			// Copies the class from the type data; an unknown class is treated as Static.
			switch (targetData.classType)
			{
				case TargetClass.Static:
					targetClass = TargetClass.Static;
					break;
				case TargetClass.Placeable:
					targetClass = TargetClass.Placeable;
					break;
				case TargetClass.Movable:
					targetClass = TargetClass.Movable;
					break;
				case TargetClass.Animated:
					targetClass = TargetClass.Animated;
					break;
				default:
					targetClass = TargetClass.Static;
					break;
			}

			data.column = (int)column;
			data.row = (int)row;
			data.direction = direction;
			data.moveXDistance = moveXDistance;
			data.outSpeed = outSpeed;
			// The pattern lists are read cyclically: with 3 names and patternAnimIndex 7, entry 7
			// % 3 = 1 is used. A null or empty list gives an empty name and speed 1.0.
			int animLenght = (animatedTargetsPattern != null && animatedTargetsPattern.Count > 0 ? patternAnimIndex % animatedTargetsPattern.Count : 0);
			data.animName = (animatedTargetsPattern != null && animatedTargetsPattern.Count > animLenght ? animatedTargetsPattern[animLenght] : string.Empty);

			int animLenghtSpeeds = (animatedTargetsSpeeds != null && animatedTargetsSpeeds.Count > 0 ? patternAnimIndex % animatedTargetsSpeeds.Count : 0);
			data.animSpeed = (animatedTargetsSpeeds != null && animatedTargetsSpeeds.Count > animLenghtSpeeds ? animatedTargetsSpeeds[animLenghtSpeeds] : 1.0f);
			data.lifesCount = animatedTargetLifes;
			data.targetType = targetType;
			data.targetClass = targetClass;
			data.typedata = targetData;


			// well done now i know positon directions etc
			// now mark all cells in matrix where the pictures will be draw
			onTargetSpawnedFillMatrix((Column)data.column, (Row)data.row, targetData);
			// The slot is written only on success, so slots after a failure keep enabled = false
			// from spawnTargetWave and are not spawned.
			spawnableTargetDatas[idexArray] = data;
			spawnableTargetDatas[idexArray].enabled = true;

			patternAnimIndex++;
			return true;
		}

		/// <summary>
		/// Prepares one slot per missing target (the aliveTargetsCount parameter hides the field of
		/// the same name) and stops at the first failure. It then assigns movement if enabled and
		/// spawns only the enabled slots. Returns true even if nothing was placed.
		/// </summary>
		bool spawnTargetWave(TargetsManager targetsManager, int aliveTargets, int aliveTargetsCount)
		{
			spawnableTargetDatas = new SpawnableTargetData[aliveTargetsCount - aliveTargets];

			int i = 0;

			while (aliveTargets < aliveTargetsCount)
			{
				spawnableTargetDatas[i].enabled = false;

				if (getNextSpawnableTargetData(i))
				{
					i++;
					aliveTargets++;
				}
				else
				{
					break;
				}
			}

			// Movement is worked out before spawnTarget so the move distances reach the created
			// targets.
			if (Manager<GameplayManager>.Get().GetStateData().useMovingTargets)
			{
				calculatemovabletargets();
			}

			for (int j = 0; j < spawnableTargetDatas.Length; j++)
			{
				if (spawnableTargetDatas[j].enabled)
				{
					spawnTarget(targetsManager, spawnableTargetDatas[j]);
				}
			}

			// aliveTargets now counts earlier targets plus the new ones; the first wave after
			// Initialize never raises the NeedToMove counters.
			if ((aliveTargets > 0) && !isFirstSpawn)
			{
				Manager<GameplayManager>.Get().GetStateData().playerShots.NeedToMove++;
				Manager<GameplayManager>.Get().GetStateData().otherPlayerShots.AINeedToMove++;
			}

			isFirstSpawn = false;

			return true;
		}

		/// <summary>
		/// Compares the live count with the respawnAt left by the previous call, then rolls a new
		/// total and a new respawnAt for the next call. Returns true only when a wave was spawned.
		/// </summary>
		bool spawnNewTargets(TargetsManager targetsManager, bool firstSpawn)
		{
			GameplayManager.StateData gameData = Manager<GameplayManager>.Get().GetStateData();

			int aliveTargets = targetsManager.GetActiveTargets(null);

			if (useAnimatedTargets)
			{
				// In animated mode the threshold is 0 and the total is 1, so a single animated
				// target is replaced only after none are left.
				respawnAt = 0;
			}

			// Example: with respawnAt 3 and 4 alive, nothing spawns. respawnAt starts at 0, so the
			// first spawn needs an empty field.
			if (aliveTargets > respawnAt)
			{
				return false;
			}
			

			if (GameManager.WaveModeEnabled)
			{
				if (gameData.gameType == GameplayManager.GameType.MiniGame
					&& gameData.miniGameType == MiniGameData.Type.WreckingBall)
				{
					if (gameData.miniGameData.useWaves)
					{
						// Next excludes its upper bound, so the +1 makes maxTargets reachable.
						aliveTargetsCount = rng.Next(gameData.miniGameData.waveConfig.minTargets, gameData.miniGameData.waveConfig.maxTargets + 1);
						respawnAt = gameData.miniGameData.waveConfig.spawnAt;
					}
					else
					{
						// Gives 4 or 5.
						aliveTargetsCount = rng.Next(4, 6);//4.5 is average for 4 or 5
						respawnAt = 1;
					}
				}
				else
				{
					//Waves 4-5
					aliveTargetsCount = rng.Next(4, 6);//4.5 is average for 4 or 5
					respawnAt = 1;
				}
			}
			else
			{
				if (GameManager.Instance.CurrentTierId == 1)
				{
					if (firstSpawn)
					{
						// Values 0..50 out of 0..99 give a 51% chance of 5.
						if (rng.Next(0, 100) <= kHorizontalMovementPerc)
						{
							aliveTargetsCount = 5;
						}
						else
						{
							aliveTargetsCount = 4;
						}
					}
					else if (rng.Next(0, 100) <= 25 && aliveTargets <= 2)
					{
						aliveTargetsCount = 5;
					}
					else
					{
						aliveTargetsCount = rng.Next(4, 6);
					}

					// Maps a total of 5 or 4 to 3, and 3 to 2.
					respawnAt = Mathf.Clamp(aliveTargetsCount - 1, 2, 3);
				}
				else
				{
					if (firstSpawn)
					{
						// 34% chance of 5.
						if (rng.Next(0, 100) <= 33)
						{
							aliveTargetsCount = 5;
						}
						else
						{
							aliveTargetsCount = 4;
						}
					}
					else if (rng.Next(0, 100) <= 25 && aliveTargets <= 2)
					{
						aliveTargetsCount = 5;
					}
					else
					{
						// Gives 3 or 4.
						aliveTargetsCount = rng.Next(3, 5);
					}

					respawnAt = Mathf.Clamp(aliveTargetsCount - 1, 2, 3);
				}
			}

			if (useAnimatedTargets)
			{
				aliveTargetsCount = 1;
			}

			// Spawns only if the roll asks for more than are alive; later waves notify
			// GameplayManager first.
			if (aliveTargets < aliveTargetsCount)
			{
				if (!firstSpawn)
				{
					Manager<GameplayManager>.Get().OnSpawnTargets();
				}

				return spawnTargetWave(targetsManager, aliveTargets, aliveTargetsCount);
			}

			return false;
		}

		/// <summary>
		/// Waits until 0.05 s after the shot's endShotTime; then, in wave mode with a wall, until
		/// playerShots.NeedToMove falls to 0; then 0.5 s more when a wall is used. force skips all
		/// three waits. After a successful spawn outside practice and without AI, every active
		/// target is reported.
		/// </summary>
		public System.Collections.IEnumerator spawnTargetCoroutine(TargetsManager targetsManager, bool firstSpawn, bool force = false)
		{
			while (TimeManager.time < Manager<GameplayManager>.Get().GetStateData().ballPhysics.endShotTime + 0.05f && !force)
			{
				yield return null;
			}

			while (Manager<GameplayManager>.Get().GetStateData().playerShots.NeedToMove > 0 && Manager<GameplayManager>.Get().GetStateData().useWall && GameManager.WaveModeEnabled && !force)
			{
				yield return null;
			}

			if (Manager<GameplayManager>.Get().GetStateData().useWall && !force)
			{
				yield return new WaitForSeconds(0.5f);
			}

			if (spawnNewTargets(targetsManager, firstSpawn))
			{
					GameplayManager.StateData gameData = Manager<GameplayManager>.Get().GetStateData();

					if (!gameData.isPractice && !gameData.aiEnabled)
					{
						// GetActiveTargets fills targetsList and returns how many it wrote.
						int targetCount = targetsManager.GetActiveTargets(targetsList);

						targetsToSend.Clear();

						for (int i = 0; i < targetCount; ++i)
						{
							TargetBase target = targetsList[i];

							// spawn_time converts seconds to rounded milliseconds, so 2.5 s is
							// sent as 2500.
							soccer.target targetData = new soccer.target()
							{
								category = Soccer.ConvertServerTargetClass(target),
								grid_idx = 0,
								id = target.uniqueId,
								pos = new soccer.position(),
								spawn_time = (int)Mathf.RoundToInt(target.spawnTime * 1000.0f),
								type = Soccer.ConvertServerTargetType(target.targetType)
							};

							// Static targets send (0, 0); Animated has no case, so its pos stays a
							// freshly created position; movers also send end_pos and speed.
							switch (target.targetTypeData.classType)
							{
								case TargetClass.Static:
									{
										targetData.pos.x = targetData.pos.y = 0.0d;
									}
									break;

								case TargetClass.Placeable:
								case TargetClass.Movable:
									{
										var placeable = (IPlaceableTarget)target;

										if (!placeable.isMoving)
										{
											targetData.pos.x = placeable.fixedGoalPosition.x;
											targetData.pos.y = placeable.fixedGoalPosition.y;
										}
										else
										{
											// is movable
											var movable = (IMovableTarget)target;

											targetData.pos.x = movable.goalStartPosition.x;
											targetData.pos.y = movable.goalStartPosition.y;

											targetData.end_pos = new soccer.position();
											targetData.end_pos.x = movable.goalEndPosition.x;
											targetData.end_pos.y = movable.goalEndPosition.y;

											targetData.speed = movable.speed;
										}
									}

									break;
							}

							targetsToSend.Add(targetData);
						}

						// Messages are sent only when a connection exists and this side uses
						// Client spawning.
						if (ServerConnection.Instance != null && spawnType == TargetsManager.SpawningLogic.Client)
						{
							ServerConnection.Instance.SendClientState(targetsToSend);
						}
					}

			}

			yield break;
		}

		/// <summary>
		/// Resets per-match state, fills the group bag, seeds rng, shuffles the bag five times and
		/// starts the first spawn. Call it before any other public method.
		/// </summary>
		public void Initialize(TargetsManager targetsManager, int seed, TargetsManager.SpawningLogic spawnLogic)
		{
			spawnType = spawnLogic;

			isFirstSpawn = true;
			movableCount = 0;

			int picSum = 0;

			foreach (var @group in spawnGroups)
			{
				picSum += @group.percentage;
			}

			int iBucket = 0;
			float approxBucketSize = 1.0f / (float)picSum;

			for (int i = 0, groupsLength = spawnGroups.Length; i < groupsLength; ++i)
			{
				// With percentages 50 and 50: floor(20 * 50 * 0.01) = 10 slots each. Slots left
				// over by flooring keep 0, which is group 0.
				int count = Mathf.FloorToInt((kRandomBucketSize * spawnGroups[i].percentage) * approxBucketSize);

				for (int j = 0; j < count; ++j)
				{
					randomTargets[iBucket++] = i;
				}
			}
			// The bag is filled before rng exists; the shuffles use the seeded rng, so the same
			// seed gives the same bag order.
			rng = new System.Random(seed);

			for (int i = 0; i < 5; ++i)
			{
				for (int j = kRandomBucketSize; j > 1; j--)
				{
					int swapId = rng.Next(j);
					int temp = randomTargets[swapId];
					randomTargets[swapId] = randomTargets[j - 1];
					randomTargets[j - 1] = temp;
				}
			}
			randomTargetsOffset = 0;

			nextUniqueId = 0;
			
			// Sentinel pairs that match no cell, so the first spawn excludes nothing.
			lastDestroyedTargetColumns = new int[] { (int)Column.Count, 3 };
			lastDestroyedTargetRows = new int[] { (int)Row.Count, (int)Row.Count };

			targetsManager.StartCoroutine(spawnTargetCoroutine(targetsManager, true));
		}

		/// <summary>
		/// Lowers the counters over the type's footprint widened by the move distances; this covers
		/// the whole path because cellColumn/cellRow hold its leftmost and lowest cell. Counters
		/// are clamped at 0. Example: a 1x1 target at column 1 with moveDistance 2 frees columns 1
		/// to 3.
		/// </summary>
		public void OnTargetDrestroyed(TargetsManager targetsManager, TargetBase target, bool spawnAfter = true)
		{
			TargetsSpawnData spawnData = target.targetTypeData.spawnData;

			// Movers are recognised as Bullseye targets with a positive speed.
			if (target is Bullseye && (target as Bullseye).speed > 0.0f)
			{
				movableCount--;
			}

			int column = (int)target.cellColumn;
			int row = (int)target.cellRow;

			column += spawnData.cellOffsetX;
			row += spawnData.cellOffsetY;

			int columnTo = column + spawnData.cellsWidth + (int)target.moveDistance;
			int rowTo = row + spawnData.cellsHeight + (int)target.moveYDistance;

			column = Mathf.Max(0, column);
			row = Mathf.Max(0, row);

			columnTo = Mathf.Min(columnTo, (int)Column.Count);
			rowTo = Mathf.Min(rowTo, (int)Row.Count);
			
			for (int j = column; j < columnTo; j++)
			{
				for (int k = row; k < rowTo; k++)
				{
					int index = k * 5 + j;
					cells[index]--;

					if (cells[index] < 0)
					{
						cells[index] = 0;
					}
				}
			}


			// Bullseye supplies its own current cells; other types give their cell plus a
			// sentinel, so only one cell is excluded.
			if (target is Bullseye)
			{
				lastDestroyedTargetColumns = (target as Bullseye).GetCurrentCellColumns();
				lastDestroyedTargetRows = (target as Bullseye).GetCurrentCellRows();
			}
			else
			{
				lastDestroyedTargetColumns = new int[] { (int)target.cellColumn, (int)Column.Count };
				lastDestroyedTargetRows = new int[] { (int)target.cellRow, (int)Row.Count };
			}
			
			if (spawnAfter)
			{
				targetsManager.StartCoroutine(spawnTargetCoroutine(targetsManager, false));
			}
		}

		/// <summary>
		/// Clears every cell counter; the remaining state is reset by Initialize.
		/// </summary>
		public void OnQuitGame()
		{
			for (int i = 0; i < (int)Column.Count; i++)
			{
				for (int j = 0; j < (int)Row.Count; j++)
				{
					int index = j * 5 + i;
					cells[index] = 0;
				}
			}
		}

		/// <summary>
		/// Marks all three rows of columns 0-1 (Left), columns 0 and 4 (Center) or columns 3-4
		/// (Right).
		/// </summary>
		public void addBarrierBlock(WallManager.WallPosition wallPosition)
		{
			hasBerrierBlock = true;

			int column = 0;
			int row = 0;

			// These values are replaced in every case; a position with no case marks nothing but
			// still sets the flag.
			int columnTo = column + 1;
			int rowTo = row + 3;

			switch (wallPosition)
			{
				case WallManager.WallPosition.Left:
					column = 0;
					row = 0;

					columnTo = column + 2;
					rowTo = row + 3;

					column = Mathf.Max(0, column);
					row = Mathf.Max(0, row);

					columnTo = Mathf.Min(columnTo, (int)Column.Count);
					rowTo = Mathf.Min(rowTo, (int)Row.Count);

					for (int j = column; j < columnTo; j++)
					{
						for (int k = row; k < rowTo; k++)
						{
							int index = k * 5 + j;
							cells[index]++;
						}
					}
					break;
				case WallManager.WallPosition.Center:
					column = 0;
					row = 0;

					columnTo = column + 1;
					rowTo = row + 3;

					column = Mathf.Max(0, column);
					row = Mathf.Max(0, row);

					columnTo = Mathf.Min(columnTo, (int)Column.Count);
					rowTo = Mathf.Min(rowTo, (int)Row.Count);

					for (int j = column; j < columnTo; j++)
					{
						for (int k = row; k < rowTo; k++)
						{
							int index = k * 5 + j;
							cells[index]++;
						}
					}

					column = 4;
					row = 0;

					columnTo = column + 1;
					rowTo = row + 3;

					column = Mathf.Max(0, column);
					row = Mathf.Max(0, row);

					columnTo = Mathf.Min(columnTo, (int)Column.Count);
					rowTo = Mathf.Min(rowTo, (int)Row.Count);

					for (int j = column; j < columnTo; j++)
					{
						for (int k = row; k < rowTo; k++)
						{
							int index = k * 5 + j;
							cells[index]++;
						}
					}
					break;
				case WallManager.WallPosition.Right:
					column = 3;
					row = 0;

					columnTo = column + 2;
					rowTo = row + 3;

					column = Mathf.Max(0, column);
					row = Mathf.Max(0, row);

					columnTo = Mathf.Min(columnTo, (int)Column.Count);
					rowTo = Mathf.Min(rowTo, (int)Row.Count);

					for (int j = column; j < columnTo; j++)
					{
						for (int k = row; k < rowTo; k++)
						{
							int index = k * 5 + j;
							cells[index]++;
						}
					}
					break;
			}
		}

		/// <summary>
		/// The wall position is not stored, so callers must pass the one given to addBarrierBlock.
		/// The flag allows one release per block, and the counters are clamped at 0.
		/// </summary>
		public void removeBarrierBlock(WallManager.WallPosition wallPosition)
		{
			if (!hasBerrierBlock)
			{
				return;
			}

			hasBerrierBlock = false;

			int column = 0;
			int row = 0;

			int columnTo = column + 1;
			int rowTo = row + 3;

			switch (wallPosition)
			{
				case WallManager.WallPosition.Left:
					column = 0;
					row = 0;

					columnTo = column + 2;
					rowTo = row + 3;

					column = Mathf.Max(0, column);
					row = Mathf.Max(0, row);

					columnTo = Mathf.Min(columnTo, (int)Column.Count);
					rowTo = Mathf.Min(rowTo, (int)Row.Count);

					for (int j = column; j < columnTo; j++)
					{
						for (int k = row; k < rowTo; k++)
						{
							int index = k * 5 + j;
							cells[index]--;

							if (cells[index] < 0)
							{
								cells[index] = 0;
							}
						}
					}
					break;
				case WallManager.WallPosition.Center:
					column = 0;
					row = 0;

					columnTo = column + 1;
					rowTo = row + 3;

					column = Mathf.Max(0, column);
					row = Mathf.Max(0, row);

					columnTo = Mathf.Min(columnTo, (int)Column.Count);
					rowTo = Mathf.Min(rowTo, (int)Row.Count);

					for (int j = column; j < columnTo; j++)
					{
						for (int k = row; k < rowTo; k++)
						{
							int index = k * 5 + j;
							cells[index]--;

							if (cells[index] < 0)
							{
								cells[index] = 0;
							}
						}
					}

					column = 4;
					row = 0;

					columnTo = column + 1;
					rowTo = row + 3;

					column = Mathf.Max(0, column);
					row = Mathf.Max(0, row);

					columnTo = Mathf.Min(columnTo, (int)Column.Count);
					rowTo = Mathf.Min(rowTo, (int)Row.Count);

					for (int j = column; j < columnTo; j++)
					{
						for (int k = row; k < rowTo; k++)
						{
							int index = k * 5 + j;
							cells[index]--;

							if (cells[index] < 0)
							{
								cells[index] = 0;
							}
						}
					}
					break;
				case WallManager.WallPosition.Right:
					column = 3;
					row = 0;

					columnTo = column + 2;
					rowTo = row + 3;

					column = Mathf.Max(0, column);
					row = Mathf.Max(0, row);

					columnTo = Mathf.Min(columnTo, (int)Column.Count);
					rowTo = Mathf.Min(rowTo, (int)Row.Count);

					for (int j = column; j < columnTo; j++)
					{
						for (int k = row; k < rowTo; k++)
						{
							int index = k * 5 + j;
							cells[index]--;

							if (cells[index] < 0)
							{
								cells[index] = 0;
							}
						}
					}
					break;
			}
		}
	}

}
