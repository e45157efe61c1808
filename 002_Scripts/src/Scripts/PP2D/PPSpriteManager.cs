/*
 * Keeps a registry of PPSprite objects in fixed 100-slot blocks and forwards each frame's Update
 * and LateUpdate from a helper component to every live sprite. Each sprite's Start runs lazily
 * before its first forwarded call. Unregistering only flags an entry. Flagged entries and sprites
 * that test false are removed by Compact once the current pass ends.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class PPSpriteManager : GlobalSingleton2<PPSpriteManager, PPSpriteManager.Behaviour>
{
	/// <summary>
	/// Registry entry; delete marks it for removal at the next Compact while it keeps its slot, so
	/// indices stay stable during a pass.
	/// </summary>
	private struct SpriteOperation
	{
		public PPSprite sprite;
		public bool delete;
	}

	/// <summary>
	/// Component whose Update and LateUpdate are the callers of the manager's private DoUpdate and
	/// DoLateUpdate.
	/// </summary>
	public class Behaviour : GlobalSingletonHelper2<PPSpriteManager, Behaviour>
	{

		public void Update()
		{
			this._singleton.DoUpdate();
		}

		public void LateUpdate()
		{
			this._singleton.DoLateUpdate();
		}
	}

	public class PPSpriteManagerBehaviour : Behaviour {
	}
	
	private const int SpritesPerBlock = 100;
	
	/// <summary>
	/// Growth appends a block instead of copying entries; entry n lives at _blocks[n / 100][n %
	/// 100].
	/// </summary>
	private SpriteOperation[][] _blocks;
	private int _count;
	private int _maxCount;
	private bool _compact;
	
	public PPSpriteManager()
	{
		this._blocks = new SpriteOperation[1][];
		this._blocks[0] = new SpriteOperation[SpritesPerBlock];
		this._maxCount = SpritesPerBlock;
	}

	protected override Behaviour AddHelper(GameObject obj)
	{
	    return obj.AddComponent<PPSpriteManagerBehaviour>();
	}

	internal void RegisterForUpdate(PPSprite sprite)
	{
		if (!sprite) {
			return;
		}
		// Only the first _count slots are live: _count 250 gives 3 blocks, and the last one holds
		// (249 % 100) + 1 = 50 entries.
		int blockCount = this._count > 0 ? (_count - 1) / SpritesPerBlock + 1 : 0;
	    for (int i = 0; i < blockCount; i++)
		{
			var block = this._blocks[i];
			int blockSize = i < blockCount - 1 ? SpritesPerBlock : (_count - 1) % SpritesPerBlock + 1;
		    for (int j = 0; j < blockSize; j++)
			{
				// A sprite re-registered before compaction is revived by clearing its flag rather
				// than being added twice.
				if (block[j].sprite == sprite)
				{
					block[j].delete = false;
					return;
				}
			}
		}
		// When full (_count 100, _maxCount 100), a block is appended and the new entry lands at
		// [1][0].
		if (this._count + 1 > this._maxCount) {
			Array.Resize(ref this._blocks, this._blocks.Length + 1);
			this._blocks[this._blocks.Length - 1] = new SpriteOperation[SpritesPerBlock];
			this._maxCount += SpritesPerBlock;
		}
		this._blocks[_count / SpritesPerBlock][_count % SpritesPerBlock] = new SpriteOperation { sprite = sprite };
		this._count++;
	}

	internal void UnregisterForUpdate(PPSprite sprite)
	{
		if (!sprite) {
			return;
		}
		int blockCount = this._count > 0 ? (_count - 1) / SpritesPerBlock + 1 : 0;
	    for (int i = 0; i < blockCount; i++)
		{
			var block = this._blocks[i];
			int blockSize = i < blockCount - 1 ? SpritesPerBlock : (_count - 1) % SpritesPerBlock + 1;
		    for (int j = 0; j < blockSize; j++)
			{
				if (block[j].sprite == sprite)
				{
					block[j].delete = true;
					this._compact = true;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Stable in-place compaction: each survivor moves down by the number of removed entries before
	/// it, so A, B (deleted), C becomes A, C with _count 2. Vacated slots get their sprite nulled.
	/// </summary>
	private void Compact()
	{
		int deleteCount = 0;
		for (int i = 0; i < this._count; i++)
		{
			int indexBlock = i / SpritesPerBlock;
			int indexPosition = i % SpritesPerBlock;
			if (!this._blocks[indexBlock][indexPosition].sprite || this._blocks[indexBlock][indexPosition].delete)
			{
				deleteCount++;
				this._blocks[indexBlock][indexPosition].sprite = null;
			}
			else
			{
				if (deleteCount > 0)
				{
					int newIndex = i - deleteCount;
					this._blocks[newIndex / SpritesPerBlock][newIndex % SpritesPerBlock] = this._blocks[indexBlock][indexPosition];
					this._blocks[indexBlock][indexPosition].sprite = null;
				}
			}
		}
		this._count -= deleteCount;
		this._compact = false;
	}

	private void DoUpdate()
	{
		try
		{
			int blockCount = this._count > 0 ? (_count - 1) / SpritesPerBlock + 1 : 0;
		    for (int i = 0; i < blockCount; i++)
		    {
				var block = this._blocks[i];
				int blockSize = i < blockCount - 1 ? SpritesPerBlock : (_count - 1) % SpritesPerBlock + 1;
			    for (int j = 0; j < blockSize; j++)
			    {
					if (block[j].delete)
					{
						continue;
					}
					if (!block[j].sprite)
					{
						this._compact = true;
						continue;
					}
					// One throwing sprite is logged without skipping the rest.
					try
					{
						if (!block[j].sprite._started)
						{
							block[j].sprite.Start();
						}
						block[j].sprite.DoUpdate();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
		finally
		{
			// Compaction runs in finally, after the loops, so slots never shift while they are
			// being walked.
			if (this._compact)
			{
				Compact();
			}
		}
	}

	private void DoLateUpdate()
	{
		try
		{
			int blockCount = this._count > 0 ? (_count - 1) / SpritesPerBlock + 1 : 0;
		    for (int i = 0; i < blockCount; i++)
		    {
				var block = this._blocks[i];
				int blockSize = i < blockCount - 1 ? SpritesPerBlock : (_count - 1) % SpritesPerBlock + 1;
			    for (int j = 0; j < blockSize; j++)
			    {
					if (block[j].delete)
					{
						continue;
					}
					if (!block[j].sprite)
					{
						this._compact = true;
						continue;
					}
					try
					{
						if (!block[j].sprite._started)
						{
							block[j].sprite.Start();
						}
						block[j].sprite.DoLateUpdate();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
		finally
		{
			if (this._compact)
			{
				this.Compact();
			}
		}
	}
}
