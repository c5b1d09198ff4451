using System;

namespace DoaEditor
{
	/// <summary>
	/// Data class for each individual officer.
	/// </summary>
	public class Officer : IComparable
	{
		private string name;
		private string hexPointerValue;
		private string hexPointerMaxValue;
	
		private int strength;
		private int intelligence;
		private Code region;

		private Code sprite;
		private Code spritecolor_ap;
		
		private Code enemy_dp;
		private Code soldiers_as_enemy;
		private Code soldiers_as_ally;
		private Code highest_tactic;
		private int agility;

		private byte[] portrait;
		private Code portrait_bg;
		
		private byte pointer;
		private byte point_pointer;
		
		private byte[] unknownBytes;

		private MainForm mf;

		public Officer(MainForm main)
		{
			mf = main;
		}

		public string HexPointerValue
		{
			get
			{
				return this.hexPointerValue;
			}
			set
			{
				hexPointerValue = value;
			}
		}

		public string HexPointerMaxValue
		{
			get
			{
				return this.hexPointerMaxValue;
			}
			set
			{
				hexPointerMaxValue = value;
			}
		}

		// Accessor function section
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				name = value;
			}
		}
		public int STR
		{
			get
			{
				return this.strength;
			}
			set
			{
				strength = value;
			}
		}
		public int INT
		{
			get
			{
				return this.intelligence;
			}
			set
			{
				intelligence = value;
			}
		}
		public Code RERegion
		{
			get
			{
				return this.region;
			}
			set
			{
				region = value;
			}
		}
		public Code Sprite
		{
			get
			{
				return this.sprite;
			}
			set
			{
				sprite = value;
			}
		}
		public Code SpriteColor_AP
		{
			get
			{
				return this.spritecolor_ap;
			}
			set
			{
				spritecolor_ap = value;
			}
		}
		public Code Enemy_DP
		{
			get
			{
				return this.enemy_dp;
			}
			set
			{
				enemy_dp = value;
			}
		}
		public Code Soldiers_As_Enemy
		{
			get
			{
				return this.soldiers_as_enemy;
			}
			set
			{
				soldiers_as_enemy = value;
			}
		}
		public Code Soldiers_As_Ally
		{
			get
			{
				return this.soldiers_as_ally;
			}
			set
			{
				soldiers_as_ally = value;
			}
		}
		public Code HighestTactic
		{
			get
			{
				return this.highest_tactic;
			}
			set
			{
				highest_tactic = value;
			}
		}
		public int AGI
		{
			get
			{
				return this.agility;
			}
			set
			{
				agility = value;
			}
		}
		public byte[] Portrait
		{
			get
			{
				return portrait;
			}
			set
			{
				this.portrait = value;
			}
		}
		public Code Portrait_BG
		{
			get
			{
				return this.portrait_bg;
			}
			set
			{
				this.portrait_bg = value;
			}
		}
		public byte[] UnknownBytes
		{
			set
			{
				this.unknownBytes = value;
			}
		}
		public byte Pointer
		{
			get
			{
				return this.pointer;
			}
			set
			{
				this.pointer = value;
			}
		}
		public byte Point_Pointer
		{
			get
			{
				return this.point_pointer;
			}
			set
			{
				this.point_pointer = value;
			}
		}
		public override string ToString()
		{
			return name;
		}

		//write the contents of the class to a byte array, and return it.
		public byte[] ToBytes()
		{
			//most of the object data is 21 bytes, plus the name (variable length)
			byte[]  temp = new byte[21+name.Length];

			//convert these values back to single bytes
			temp[0] = Convert.ToByte(strength);
			// Convert.ToByte throws OverflowException outside 0..255, so each stat must stay in
			// that range.
			temp[1] = Convert.ToByte(intelligence);
			
			temp[2] = region.Byte;
			temp[3] = sprite.Byte;
			temp[4] = spritecolor_ap.Byte;
			temp[5] = enemy_dp.Byte;
			
			temp[6] = soldiers_as_enemy.Byte;
			temp[7] = soldiers_as_ally.Byte;
			temp[8] = highest_tactic.Byte;
			temp[9] = Convert.ToByte(agility);

			//copy the 6 bytes that represent the portrait
			for(int i=0;i<6;i++)
			{
				// Portrait must hold at least 6 bytes or this throws IndexOutOfRangeException.
				temp[10+i] = portrait[i];
			}
			
			temp[16] = portrait_bg.Byte;

			//copy the unknown bytes up to the 19th byte.
			for(int i=0;i<3;i++)
			{
				// UnknownBytes must be set with at least 3 bytes before packing; it has no getter,
				// so packing is its only use.
				temp[17+i] = unknownBytes[i];
			}
			
			// 19th byte is determined by name... more than 2 names = 32, otherwise 255.
			string n = name.Trim();
			// Split counts words, so "A B C" gives 3 parts and writes 32, while "A B" writes 255.
			if(n.Split(' ').Length > 2)
				temp[19] = 32;
			else
				temp[19] = 255;

			// convert name to byte to put on the array.
			for(int i=0;i<name.Length;i++)
			{
				// Name is not trimmed here, so leading or trailing spaces are still written as
				// bytes.
				temp[20+i] = mf.charToByte(name[i]);
			}

			//end of name is marked with 0xff
			temp[20+name.Length] = 255;
			return temp;
		}

		// compare by name; anything that is not an officer compares equal
		public int CompareTo(object obj)
		{
			// Only the other officer's name is compared, so two records with the same name sort as
			// equal whatever their pointers.
			if(obj is Officer)
				return this.Name.CompareTo(((Officer)obj ).Name);
			return 0;
		}
	}
}
