/*
 * Holds two data types for vehicles. VFrame is a flat record of drivetrain, electrical and control
 * readings that Clear resets and ToString prints as debug text. VProp is a string-keyed bag of
 * boxed string, int, float, bool and Color values, read back through typed getters that fall back
 * to defaults and merged from other bags with SetProp. It converts to and from a compact binary
 * form with Serialize and Deserialize. SetCustomData updates existing entries from "name = value"
 * text, converting each value to the type already stored.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using JALVIVIK.SurfaceMap;
using JALVIVIK.Vehicle;
using Rewired;

namespace JALVIVIK.Vehicle
{
	/// <summary>
	/// Nothing here computes readings; fields change only by direct assignment or through Clear.
	/// </summary>
	public class VFrame
	{
		public string carName;														
		public string driverName;														
																						
		// general state
		public MotorState stateMotor;

		public bool isGrounded;
		public bool isUpside;

		public bool isAutoclutchOn;
		public SurfaceType surfaceType;
		
		public float modifierEngine;
		public float modifierCarb;
		public float modifierIgnition;
		public float modifierClutch;
		public float modifierStarter;
		public float steering;
		public float acceleration;
		// speedometer
		public float speed;
		public int gear;
		public float gearRatio;
		// manometrs
		public float clutch;
		public float brake;

		public float handbrake;

		// fuel system
		public float fuelAmount;
		public float fuelEconomy;
		public float fuelPerformance;

		// air intake
		public float airFlow;		

		// carb 
		public float throtleCarb;
		public float mixtureCarb;

		public float loadMotor;

		// starter rpm
		public float rpmStarter;

		// motor data
		public float rpmMotor;
		public float rpmMotorFree;
		public float rpmMotorAbs;
		public float rpmMotorMax;
		public float rpmMotorBest;

		// clutch
		public float rpmClutch;
		public float rpmClutchFree;

		// gear box data
		public float rpmGBox;

		// differential box data
		public float rpmDBox;

		// drive shaft data
		public float rpmDShaft;
						
		// real data
		public float rpmHubFR;
		public float rpmHubFL;
		public float rpmHubRR;
		public float rpmHubRL;

		// suspension
		public float rpmSuspensionFR;
		public float rpmSuspensionFL;
		public float rpmSuspensionRR;
		public float rpmSuspensionRL;

		// power engine
		public float powerFreeMotor;
		public float powerMotor;
		public float powerStarter;

		// motor torque
		public float torqueMotor;
		// clutch torque
		public float torqueClutch;
		// gear box torque
		public float torqueGBox; 
		// differential box torque
		public float torqueDBox; 
		// drive shaft torque
		public float torqueDShaft;

		// real torque
		public float torqueHubFR;
		public float torqueHubFL;
		public float torqueHubRR;
		public float torqueHubRL;

		// suspension
		public float torqueSuspensionFR;
		public float torqueSuspensionFL;
		public float torqueSuspensionRR;
		public float torqueSuspensionRL;

		// brake torque
		public float brakeTorqueMotor;
		public float brakeTorqueClutch;
		public float brakeTorqueGBox; 
		public float brakeTorqueDBox; 
		public float brakeTorqueDShaft;
		public float brakeTorqueHubFR;
		public float brakeTorqueHubFL;
		public float brakeTorqueHubRR;
		public float brakeTorqueHubRL;

		// real brake
		public float brakeHubFR;
		public float brakeHubFL;
		public float brakeHubRR;
		public float brakeHubRL;

		// suspension
		public float brakeTorqueSuspensionFR;
		public float brakeTorqueSuspensionFL;
		public float brakeTorqueSuspensionRR;
		public float brakeTorqueSuspensionRL;

		// ignition
		public float currentIgnition;
		public float timingIgnition;
		
		// swithes
		public bool switchIgnition;
		public bool switchStarter;
		
		// consumptions
		public float actualConsumptionGenerator;
		public float actualConsumptionBattery;
		public float actualConsumptionIgnition;
		public float actualConsumptionStarter;
		
		// ampers
		public float amperGenerator;
		public float amperIgnition;
		public float amperBattery;
		public float amperStarter;

		// special data
		public float spinClutch;
		public float levelBattery;
		public bool isRunningMotor;
					
		public float tempMotor;
		public float tempWater;

		public float shiftClutch;

		// info
		public uint  frameCounter;

		/// <summary>
		/// Starts from the same values that Clear sets.
		/// </summary>
		public VFrame()
		{
			Clear();
		}

		/// <summary>
		/// Resets readings to zero or false, the motor to Stop and the surface to DIRT. carName,
		/// driverName, speed, fuelPerformance and rpmMotorBest are left as they were, so a reused
		/// frame keeps them. rpmMotorMax is set to 1, not 0.
		/// </summary>
		public void Clear()
		{
			frameCounter			   = 0;
			
			stateMotor = MotorState.Stop;

			isGrounded = false;
			isUpside   = false;

			surfaceType = SurfaceType.DIRT;

			modifierCarb    = 0;
			modifierEngine  = 0;
			modifierIgnition= 0;
			modifierClutch  = 0;
			modifierStarter = 0;

			isRunningMotor = false;

			switchIgnition = false;
			switchStarter = false;
			isAutoclutchOn = false;	
			
			steering = 0.0f;
			acceleration = 0.0f;
			clutch = 0.0f;
			gear = 0;
			gearRatio = 0.0f;
			brake= 0;
			handbrake = 0;

			fuelAmount = 0;
			fuelEconomy = 0;

			powerMotor = 0;
			powerFreeMotor = 0;
			powerStarter = 0;
			loadMotor = 0;
			
			tempMotor = 0;
			tempWater = 0;

			spinClutch = 0;

			timingIgnition = 0;
			currentIgnition = 0;

			// consumptions
			actualConsumptionGenerator = 0;
			actualConsumptionBattery = 0;
			actualConsumptionIgnition = 0;
			actualConsumptionStarter = 0;
			
			// ampers
			amperGenerator = 0;
			amperIgnition = 0;
			amperBattery = 0;
			amperStarter = 0;

			levelBattery = 0;

			airFlow = 0;
			
			throtleCarb = 0;
			mixtureCarb = 0;

			rpmStarter = 0;

			rpmMotorMax = 1;

			rpmMotor = 0;
			rpmMotorFree = 0;
			rpmMotorAbs = 0;
						
			rpmClutch = 0;
			rpmClutchFree = 0;
			
			rpmGBox = 0;

			rpmDBox = 0;

			rpmDShaft = 0;
						
			rpmHubFR = 0;
			rpmHubFL = 0;
			rpmHubRR = 0;
			rpmHubRL = 0;

			rpmSuspensionFR = 0;
			rpmSuspensionFL = 0;
			rpmSuspensionRR = 0;
			rpmSuspensionRL = 0;
						
			torqueMotor = 0;

			torqueClutch = 0;

			torqueGBox = 0;

			torqueDBox = 0;

			torqueDShaft = 0;
						
			torqueHubFR = 0;
			torqueHubFL = 0;
			torqueHubRR = 0;
			torqueHubRL = 0;
			
			torqueSuspensionFR = 0;
			torqueSuspensionFL = 0;
			torqueSuspensionRR = 0;
			torqueSuspensionRL = 0;
								
			brakeTorqueMotor = 0;
			brakeTorqueClutch = 0;
			brakeTorqueGBox = 0;
			brakeTorqueDBox = 0;
			brakeTorqueDShaft = 0;
			brakeTorqueHubFR = 0;
			brakeTorqueHubFL = 0;
			brakeTorqueHubRR = 0;
			brakeTorqueHubRL = 0;
			
			brakeHubFR = 0;
			brakeHubFL = 0;
			brakeHubRR = 0;
			brakeHubRL = 0;
			
			brakeTorqueSuspensionFR = 0;
			brakeTorqueSuspensionFL = 0;
			brakeTorqueSuspensionRR = 0;
			brakeTorqueSuspensionRL = 0;
					
			brakeTorqueSuspensionFR = 0;
			brakeTorqueSuspensionFL = 0;
			brakeTorqueSuspensionRR = 0;
			brakeTorqueSuspensionRL = 0;

			tempMotor = 0;
			tempWater = 0;
			
			shiftClutch = 0;
		}
		/// <summary>
		/// Builds a multi-line text report. The &lt;color&gt; tag is Unity rich text, so the frame
		/// number shows in orange where rich text is on and as the raw tag elsewhere.
		/// </summary>
		override public string ToString()
		{
			string description = "";
						
			description += string.Format("FRAME <color=orange>{0}</color>  DATA\n",frameCounter);
			// A null carName or driverName prints as empty text.
			description += string.Format("\n=== {0}  {1} ===\n",carName, driverName);

			description += string.Format("\n=== CAR ===\n speed:{0}  gear:{1} stateMotor:{2} isGrounded:{3} isUpside:{4} surfaceType:{5} acc:{6} brake:{7} hbrake:{8}",speed,gear,stateMotor,isGrounded,isUpside,surfaceType,acceleration,brake,handbrake);
			
			description += string.Format("\n=== FUEL ===\n amount:{0}",fuelAmount);
			
			description += string.Format("\n=== AIR ===\n airFlow:{0}",airFlow);
			
			description += string.Format("\n=== CARB ===\n mixture:{0} throttle:{1} air:{2} modifier:{3}",mixtureCarb,throtleCarb,airFlow, modifierCarb);
			
			description += string.Format("\n=== IGNITION ===\n switchIgnition:{0} timingIgnition:{1}  amper:{2} current:{3}  consuption:{4}  modifier:{5}",switchIgnition,timingIgnition,amperIgnition,currentIgnition,actualConsumptionIgnition, modifierIgnition);
			
			description += string.Format("\n=== STARTER ===\n switchStarter:{0} rpm:{1} amper:{2} consuption:{3} power:{4} modifierStarter:{5}",switchStarter,rpmStarter,amperStarter,actualConsumptionStarter,powerStarter,modifierStarter);

			description += string.Format("\n=== MOTOR ===\n state:{0} rpmMotor:{1}, rpmMotorFree:{2} rpmMotorMax:{3} rpmABS:{4}\ntorque:{5}  brakeTorque:{6}  power:{7}  freePower:{8}\n fuelEconomy:{9} isRunningMotor:{10} load:{11} modifier:{12}",stateMotor, rpmMotor, rpmMotorFree, rpmMotorMax,rpmMotorAbs, torqueMotor, brakeTorqueMotor, powerMotor, powerFreeMotor, fuelEconomy, isRunningMotor, loadMotor, modifierEngine);
			
			description += string.Format("\n=== CLUTCH ===\n rpm:{0}, torque:{1}, motorBrake:{2} shift:{3} rpmFree:{4}  spin:{5} autoClutch:{6} useClutch:{7} modifier:{8}",
				rpmClutch,torqueClutch,brakeTorqueClutch,shiftClutch,rpmClutchFree, spinClutch, isAutoclutchOn, clutch, modifierClutch);
			
			description += string.Format("\n=== GBOX ===\n rpm:{0}, torque:{1}, motorBrake:{2}, gear:{3} ratio:{4}",rpmGBox, torqueGBox, brakeTorqueGBox, gear, gearRatio);
			
			description += string.Format("\n=== DBOX ===\n rpm:{0}, torque:{1}, motorBrake:{2}",rpmDBox, torqueDBox, brakeTorqueDBox);
						
			description += string.Format("\n=== HUBS ===\n");
			description += string.Format("HUB_FR rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmHubFR,torqueHubFR,brakeTorqueHubFR);
			description += string.Format("HUB_FL rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmHubFL,torqueHubFL,brakeTorqueHubFL);
			description += string.Format("HUB_RR rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmHubRR,torqueHubRR,brakeTorqueHubRR);
			description += string.Format("HUB_RL rpm:{0}, torque:{1}, motorBrake:{2}", rpmHubRL,torqueHubRL,brakeTorqueHubRL);
						
			description += string.Format("\n=== SUSPENSIONS ===\n");
			description += string.Format("SUSPENSION_FR rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionFR,torqueSuspensionFR,brakeTorqueSuspensionFR);
			description += string.Format("SUSPENSION_FL rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionFL,torqueSuspensionFL,brakeTorqueSuspensionFL);
			description += string.Format("SUSPENSION_RR rpm:{0}, torque:{1}, motorBrake:{2}\n", rpmSuspensionRR,torqueSuspensionRR,brakeTorqueSuspensionRR);
			description += string.Format("SUSPENSION_RL rpm:{0}, torque:{1}, motorBrake:{2}", rpmSuspensionRL,torqueSuspensionRL,brakeTorqueSuspensionRL);
			description += string.Format("\n-------------------  FRAME END -------------------\n");
			return description;
		}
	}

	/// <summary>
	/// The public id field is separate from any "id" entry in props; nothing in this class keeps
	/// the two in step.
	/// </summary>
	public class VProp
	{
		public string id;
	
		/// <summary>
		/// Values are boxed, so each getter must unbox to the exact stored type.
		/// </summary>
		protected Dictionary<string, System.Object> props;

		public VProp()												{ props = new Dictionary<string, System.Object>();	}
		
		/// <summary>
		/// The new dictionary holds the same value objects as the source; the id field is not
		/// copied.
		/// </summary>
		public VProp(VProp newProp)			
		{ 
			props = new Dictionary<string, System.Object>();
			
			foreach(KeyValuePair<string, System.Object> kvp in newProp.props)
			{
				props.Add(kvp.Key, kvp.Value); 
			}
		}
		/// <summary>
		/// Empties and releases the dictionary when the object is finalized.
		/// </summary>
		~VProp()												
		{
			props.Clear();
			props = null;
		}

		/// <summary>
		/// Only a missing key gives defValue; a stored value of another type throws
		/// InvalidCastException.
		/// </summary>
		public string	GetString(string id, string defValue = "")
		{
			if (props.ContainsKey(id))
			{
				return (string)props[id];
			}
			return defValue;
		}

 		/// <summary>
 		/// Unlike the other getters, a type mismatch also returns defValue. For example, a value
 		/// stored with SetInt(3) cannot be unboxed as float, so GetFloat returns the default, not
 		/// 3.
 		/// </summary>
 		public float	GetFloat(string id, float defValue = 0)
		{
			try
			{
				if (props.ContainsKey(id))
				{
					return (float)props[id];
				}
				return defValue;
			}
			catch
			{
				return defValue;
			}
		}

		public int		GetInt(string id, int defValue = 0)
		{
			if (props.ContainsKey(id))
			{
				return (int)props[id];
			}
			return defValue;
		}

		
		/// <summary>
		/// new Color() is (0, 0, 0, 0), transparent black.
		/// </summary>
		public Color	GetColor(string id, Color defValue = new Color())
		{
			if (props.ContainsKey(id))
			{
				return (Color)props[id];
			}
			return defValue;
		}
		
		public bool		GetBool(string id, bool defValue = false)
		{
			if (props.ContainsKey(id))
			{
				return (bool)props[id];
			}
			return defValue;
		}

		/// <summary>
		/// Each setter inserts the key or overwrites it, and can change the stored type of an
		/// existing key.
		/// </summary>
		public void		SetString(string id, string value)			{	if (props.ContainsKey(id)) {props[id] = value; }else{ props.Add(id,value);} }
		public void		SetInt(string id, int value)				{   if (props.ContainsKey(id)) {props[id] = value; }else{ props.Add(id,value);}  }
		public void		SetBool(string id, bool value)				{   if (props.ContainsKey(id)) {props[id] = value; }else{ props.Add(id,value);}  }
		public void		SetFloat(string id, float value)			{	if (props.ContainsKey(id)) {props[id] = value; }else{ props.Add(id,value);}  }
		public void		SetColor(string id, Color value)			{	if (props.ContainsKey(id)) {props[id] = value; }else{ props.Add(id,value);}  }

		/// <summary>
		/// Merges newProp into this bag: new keys are added, and existing keys are overwritten
		/// except "id", which keeps its current value once it is present.
		/// </summary>
		public void		SetProp(VProp newProp)
		{
			foreach(KeyValuePair<string, System.Object> kvp in newProp.props)
			{
				if (props.ContainsKey(kvp.Key))
				{
					if (kvp.Key != "id") props[kvp.Key] = kvp.Value; 
				}
				else
				{
					props.Add(kvp.Key, kvp.Value);	
				}
			}
		}

		/// <summary>
		/// One key=value per line, in dictionary enumeration order.
		/// </summary>
		override public string ToString()
		{
			string res = string.Empty;
			foreach(KeyValuePair<string, System.Object> kvp in props)
			{
				res = res + kvp.Key + "=" + kvp.Value + "\n";
			}
			return res;
		}

		/// <summary>
		/// The same pairs on one line, each followed by ", ", including the last.
		/// </summary>
		public string		ToReadable()
		{
			string res = string.Empty;
			foreach(KeyValuePair<string, System.Object> kvp in props)
			{
				res = res + kvp.Key + "=" + kvp.Value + ", ";
			}
			return res;
		}

		/// <summary>
		/// Each entry is written as a 1-byte name length and UTF-8 name, a 1-byte BinaryTypes code,
		/// then the value. Entries whose value is null are left out. Any exception makes the whole
		/// call return null rather than partial bytes.
		/// </summary>
		public byte[]		Serialize()
		{
			try
			{
				MemoryStream 		stream = new MemoryStream();
				BinaryWriter		writer = new BinaryWriter(stream);

				foreach(KeyValuePair<string, System.Object> kvp in props)
				{
					System.Object obj = kvp.Value;
					if (obj == null) 
					{
						continue;
					}
					
					// Names always use the 1-byte length form.
					WriteString(ref writer, kvp.Key);
					BinaryTypes type = GetTypeCode(obj);
					writer.Write((byte)type);

					switch(type)
					{
					case BinaryTypes.String:
						{
							WriteString(ref writer, (string)obj);
						}break;
					case BinaryTypes.LongString:
						{
							WriteLongString(ref writer, (string)obj);
						}break;
					case BinaryTypes.Int:
						{
							writer.Write((int)obj);
						}break;
					case BinaryTypes.Float:
						{
							writer.Write((float)obj);
						}break;
					case BinaryTypes.Bool:
						{
							writer.Write((bool)obj);
						}break;
					case BinaryTypes.Color:
						{
							Color col = (Color) obj;
							Color32 col32 = col;
						
							// Packs the colour as ARGB. Color32(r 255, g 128, b 0, a 255) becomes
							// 0xFFFF8000. unchecked keeps the cast from throwing under checked
							// arithmetic when the alpha sets the top bit.
							uint color = unchecked((uint) ( (col32.a<<24) | (col32.r<<16) | (col32.g << 8) | col32.b));
							writer.Write(color);
						}break;
					}
				}

				// ToArray returns only the bytes written, not the stream's spare capacity.
				return stream.ToArray();
			}
			catch(Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Uses a single length byte; GetTypeCode sends string values of 256 bytes or more to
		/// WriteLongString instead.
		/// </summary>
		void			WriteString(ref BinaryWriter writer, string str)
		{
			byte[] nameBytes = Encoding.UTF8.GetBytes(str);
			writer.Write((byte)nameBytes.Length);
			writer.Write(nameBytes, 0, nameBytes.Length);
		}

		/// <summary>
		/// Same as WriteString but with a 4-byte length, for strings of 256 or more bytes.
		/// </summary>
		void			WriteLongString(ref BinaryWriter writer, string str)
		{
			byte[] nameBytes = Encoding.UTF8.GetBytes(str);
			// BinaryWriter writes the int as 4 little-endian bytes, which Deserialize reads back
			// with ReadInt32.
			writer.Write(nameBytes.Length);
			writer.Write(nameBytes, 0, nameBytes.Length);
		}

		/// <summary>
		/// Chooses the wire type from the runtime type. Strings under 256 bytes in UTF-8 use the
		/// short form. Unlisted types give Invalid.
		/// </summary>
		public static BinaryTypes	GetTypeCode(System.Object obj)
		{
			Type type = obj.GetType();
			if (type == typeof(string))
			{
				if (Encoding.UTF8.GetByteCount((string)obj) < 256) return BinaryTypes.String; else return BinaryTypes.LongString;
			}
			else if (type == typeof(int))
			{
				return BinaryTypes.Int;
			}
			else if (type == typeof(float))
			{
				return BinaryTypes.Float;
			}
			else if (type == typeof(bool))
			{
				return BinaryTypes.Bool;
			}
			else if (type == typeof(byte[]))
			{
				return BinaryTypes.ByteArray;
			}
			else if (type == typeof(Color))
			{
				return BinaryTypes.Color;
			}

			return BinaryTypes.Invalid;
		}

		/// <summary>
		/// Adds entries to the existing dictionary rather than replacing it. A name that is already
		/// present makes Add throw. The exception is caught and reading stops; entries read
		/// before that point are kept, and false is returned.
		/// </summary>
		public bool			Deserialize(byte[] array)
		{
			// A null array returns false without touching props.
			if (array == null) return false;

			bool ok = true;

			try
			{
				MemoryStream				stream = new MemoryStream(array);
				BinaryReader				reader = new BinaryReader(stream);


				// Reads until the stream is exhausted. Truncated data throws EndOfStreamException,
				// which the catch below turns into a false result.
				while(stream.Position < stream.Length)
				{
					// Mirrors Serialize: a name length byte, the name, a type code byte, then the
					// value.
					int 	nameLength 	= reader.ReadByte();
					string	name 		= Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
					
					// A code with no branch below reads no value bytes, so the next loop pass
					// reads the following byte as a name length.
					BinaryTypes types = (BinaryTypes)reader.ReadByte();
					
					// String has its own if; the else-if chain below starts at LongString, and a
					// String code matches none of its branches.
					if (types == BinaryTypes.String)
					{
						int 	valueLength = reader.ReadByte();
						string  value 		= Encoding.UTF8.GetString(reader.ReadBytes(valueLength));
						
						props.Add(name, value);
					}

					if (types == BinaryTypes.LongString)
					{
						int 	valueLength = reader.ReadInt32();
						string  value 		= Encoding.UTF8.GetString(reader.ReadBytes(valueLength));
						
						props.Add(name, value);
					}
					else  if (types == BinaryTypes.Int)
					{
						int value = reader.ReadInt32();

						props.Add(name, value);
					}
					else  if (types == BinaryTypes.Float)
					{
						float value = reader.ReadSingle();

						props.Add(name, value);
					}
					else  if (types == BinaryTypes.Bool)
					{
						bool value = reader.ReadBoolean();
						
						props.Add(name, value);
					}
					else  if (types == BinaryTypes.Color)
					{
						uint argb = reader.ReadUInt32();
						// Unpacks the ARGB layout written by Serialize: bits 24-31 alpha, 16-23
						// red, 8-15 green, 0-7 blue.
						Color value = new Color32((byte)((argb>>16) & 0xff), (byte)((argb>>8) & 0xff), (byte)((argb) & 0xff), (byte)((argb>>24) & 0xff));
						
						props.Add(name, value);
					}
				}

			}
			catch(Exception)
			{
				ok = false;
			}

			
			return ok;
		}

		/// <summary>
		/// Applies text of the form name = value, one entry per line. Empty lines and lines
		/// starting with // or ; are skipped. Only keys already in the bag change, and each value
		/// is parsed into the type currently stored. Unknown keys, lines without '=' and
		/// unsupported stored types set the result to false, but later lines are still applied. A
		/// value that fails to parse throws out of the method.
		/// </summary>
		public bool		SetCustomData(string customData)
		{
			bool ok = true;
			
			string [] lines = customData.Split(new char[]{'\n'});
			foreach(string line in lines)
			{
				if (line.Length == 0) continue;
				if (line.StartsWith("//")) continue;
				if (line.StartsWith(";")) continue;
				
				string [] tokens = line.Split(new char[]{'='});
				if (tokens.Length == 0) continue;
				
				if (tokens.Length > 1)
				{
					string name 	= tokens[0].Trim();
					// Only the text between the first and second '=' is used, so "a = 1 = 2" gives
					// "1". Trim also removes a trailing carriage return left by CRLF text.
					string value 	= tokens[1].Trim();
					
					if (props.ContainsKey(name))
					{
						// Chooses the branch by the full runtime type name of the stored value,
						// such as "System.Int32" for an int.
						string typeName = props[name].GetType().ToString();
						switch(typeName)
						{
							case "System.String":
							{
								SetString(name, value);
							}break;
						
							case "System.Int32":
							{
								int ivalue;
							
								// Int accepts hex such as "0x1F" (31), binary such as "0b101" (5),
								// or a decimal that is cut toward zero: "3.7" gives 3 and "-2.5"
								// gives -2.
								if (value.StartsWith("0x"))
								{
									string hexValue = value.Split(new char[]{'x'})[1];
									ivalue = System.Convert.ToInt32(hexValue, 16);
								}
								else 
								if (value.StartsWith("0b"))
								{
									string hexValue = value.Split(new char[]{'b'})[1];
									ivalue = System.Convert.ToInt32(hexValue, 2);
								}
								else
								{
									ivalue = (int)float.Parse(value, CultureInfo.InvariantCulture);
								}
								SetInt(name, ivalue);
							}break;

							case "System.Single":
							{
								// Invariant culture, so a dot is always the decimal separator
								// whatever the system locale.
								float fvalue = float.Parse(value, CultureInfo.InvariantCulture);
								SetFloat(name, fvalue);
							}break;

							case "System.Boolean":
							{
								// Convert.ToBoolean accepts "true" or "false" in any letter case
								// and throws on anything else.
								SetBool(name, System.Convert.ToBoolean(value));
							}break;
							
							case "UnityEngine.Color":
							{
								Color color = GetColorFromString(value);
								SetColor(name, color);
							}break;

							default:
							{
								ok = false;
							}break;
						}
					}
					else
					{
						// A key not already present is never added by this method.
						ok = false;
					}
				}
				else
				{
					ok = false;
				}
			}
			return ok;
		}
	
		/// <summary>
		/// Accepts "0xAARRGGBB" or "0xRRGGBB", and the six-digit form gets full alpha. Any other
		/// text, including a missing 0x prefix or another digit count, returns white.
		/// </summary>
		public static Color GetColorFromString(string color)
		{
			if (color.StartsWith("0x")) 
			{
				string hexValue = color.Split(new char[]{'x'})[1];
				if (hexValue.Length == 8)
				{
					// An alpha of 0x80 or more makes ivalue negative, but the shifts and masks
					// still give the right bytes: 0x80FF0000 gives a 128, r 255, g 0, b 0.
					int ivalue = System.Convert.ToInt32(hexValue, 16);
					byte a = (byte)((ivalue>>24) & 0xff);
					byte r = (byte)((ivalue>>16) & 0xff);
					byte g = (byte)((ivalue>>8) & 0xff);
					byte b = (byte)((ivalue) & 0xff);
					return new Color32(r,g,b,a);
				}
				else if (hexValue.Length == 6)
				{
					int ivalue = System.Convert.ToInt32(hexValue, 16);
					byte r = (byte)((ivalue>>16) & 0xff);
					byte g = (byte)((ivalue>>8) & 0xff);
					byte b = (byte)((ivalue) & 0xff);
					return new Color32(r,g,b,255);
				}
			}
			return Color.white;
		}
	};
}
