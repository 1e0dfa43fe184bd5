/*
 * Shuffle ability limited to enemy characters: its constructor sets ShuffleType.ENEMIES, and Start
 * assigns the same name again.
 */
namespace Abilities
{
	public class ShuffleEnemies : ShuffleCharacters
	{		
        public ShuffleEnemies():base() {
            Name = "ShuffleEnemies";
            _shuffleType = ShuffleType.ENEMIES;
        }

        protected override void Start()
        {
            Name = "ShuffleEnemies";
        }
	}
}
