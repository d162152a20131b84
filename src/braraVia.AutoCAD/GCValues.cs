/*
 * Collects group-code/value pairs in insertion order and converts them into an AutoCAD
 * ResultBuffer. The Add overloads keep only string, int, short, double or ObjectId values and
 * silently skip any other type. A null value is stored as either a null ObjectId or a null string,
 * depending on the code. ToResultBuffer first strips null entries from the list itself, so calling
 * it changes the collection.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD;

public class GCValues {

	private List<GCValue> items = new List<GCValue>();

	public int Count {
		get {
			return items.Count;
		}
	}

	public void Add<T>(DxfCode code, T value) {

		// For pointer and ownership codes, a null is stored as ObjectId.Null, which
		// RemoveNullObjectIds later drops just as it drops null values.
		if(value == null) {
			switch(code) {
				case DxfCode.FirstEntityId:
				case DxfCode.End:
				case DxfCode.SoftPointerId:
				case DxfCode.HardPointerId:
				case DxfCode.SoftOwnershipId:
				case DxfCode.HardOwnershipId:
					items.Add(
						new DxfCodeValue<ObjectId>(
							code: code,
							value: ObjectId.Null
						)
					);
				break;
				default:
					items.Add(
						new DxfCodeValue<string>(
							code: code,
							value: null
						)
					);
				break;
			}
		} else if(
			(
				value.GetType() == typeof(string) ||
				value.GetType() == typeof(int) ||
				value.GetType() == typeof(short) ||
				value.GetType() == typeof(double)
			) || value.GetType() == typeof(ObjectId)
		) items.Add(
			new DxfCodeValue<T>(
				code: code,
				value: value
			)
		);

	}

	public void Add<T>(int code, T value) {

		// Same null handling as the DxfCode overload, keyed on raw code numbers; accepted values
		// are wrapped in GCValue<T> instead of DxfCodeValue<T>.
		if(value == null) {
			switch(code) {
				case -2:
				case -1:
				case 330:
				case 340:
				case 350:
				case 360:
					items.Add(
						new GCValue<ObjectId>(
							code: code,
							value: ObjectId.Null
						)
					);
				break;
				default:
					items.Add(
						new GCValue<string>(
							code: code,
							value: null
						)
					);
				break;
			}
		} else if(
			(
				value.GetType() == typeof(string) ||
				value.GetType() == typeof(int) ||
				value.GetType() == typeof(short) ||
				value.GetType() == typeof(double)
			) || value.GetType() == typeof(ObjectId)
		) items.Add(
			new GCValue<T>(
				code: code,
				value: value
			)
		);

	}

	public bool Contains(GCValue value) {
		// Value is compared with object.Equals, so equal numbers or strings held in different
		// boxes match.
		return items.Any <GCValue> (
			(GCValue item) => item.Code == value.Code && object.Equals(item.Value, value.Value)
		);
	}

	public bool ContainsCode(DxfCode code) {
		return items.Count != 0 && items.Any <GCValue> (
			(GCValue item) => item.Code == (int)code
		);
	}

	public bool ContainsCode(int code) {
		return items.Count != 0 && items.Any <GCValue> (
			(GCValue item) => item.Code == code
		);
	}

	public int IndexOf(GCValue value) {

		int i = -1;

		if(Contains(value)) {
			i = items.IndexOf(
				items.First<GCValue>(
					(GCValue item) => item.Code == value.Code && object.Equals(item.Value, value.Value)
				)
			);
		}

		return i;

	}

	public int IndexOf(DxfCode code, int nStart=0) {

		int i = -1;

		// ContainsCode checks the whole list, so a code found only before nStart still passes this
		// test and the scan then returns -1.
		if(ContainsCode(code)) {
			for (int j = nStart; j < items.Count; j++) {
				if(items[j].Code == (int)code) {
					i = j;
					break;
				}
			}
		}

		return i;

	}

	public int IndexOf(int code, int nStart=0) {

		int i = -1;

		if(ContainsCode(code)) {
			for (int j = nStart; j < items.Count; j++) {
				if(items[j].Code == code) {
					i = j;
					break;
				}
			}
		}

		return i;

	}

	public void RemoveItems(int start, int cnt = 1) {
		// Every pass removes at the same index as later items shift into it; with five items,
		// RemoveItems(3, 4) removes two and the remaining passes do nothing.
		for (int i = 0; i < cnt; i++) {
			if(items.Count > start) items.RemoveAt(start);
		}
	}

	public void RemoveNullObjectIds() {
		items.RemoveAll(
			i =>
				i.Value == null ||
				(
					i.Value.GetType() == typeof(ObjectId) &&
					(ObjectId)i.Value == ObjectId.Null
				)
		);
	}

	public ResultBuffer ToResultBuffer() {
		// Null values and null ObjectIds are removed from this collection permanently before
		// conversion.
		RemoveNullObjectIds();
		ResultBuffer ret = new ResultBuffer(
			items
				.Select(i => GCExtension.ToTypedValue(i.Code, i.Value))
				.ToArray()
		);
		return ret;
	}

	public override string ToString() {
		// With one item the text is "1 Wert"; any other count, including zero, gets "Werte".
		return Count + " Wert" + (items.Count == 1 ? "" : "e");
	}

}
