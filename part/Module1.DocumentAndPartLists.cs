/*
 * Provides pointer-level helpers for document lists, document structure items and part lists, plus
 * checked vector and iterator primitives over arrays of 4-byte pointers or ints. A document list
 * keeps a cursor index at offset 4 and a vector at offset 8; NextDocument and PreviousDocument
 * move that cursor and return null once it leaves the vector, which is what ends the loops that
 * start from ely. A part list keeps its cursor at offset 24, and FirstPart or LastPart set it
 * before NextPart moves it on. The iterator wrappers lu, lz, lv and ls forward to hz, ig, ia and
 * hy, which hold the current element address at offset 4 and check it against the container's
 * start and end addresses (offsets 12 and 16) before each move or read. The document and
 * structure-item accessors read and write int fields at fixed byte offsets.
 */
using System.Runtime.InteropServices;
using std;

internal partial class Module1
{
	/// <summary>
	/// Walks both ranges from the back, stepping each pointer down by 28 bytes before acting, so
	/// the first swap touches the last element of [_First, _Last). Swapping instead of copying
	/// leaves the old destination values in the source slots. Returns the new start of the
	/// destination block; if _First equals _Last, nothing moves and _Dest comes back unchanged.
	/// </summary>
	internal unsafe static il* MoveBackward(il* _First, il* _Last, il* _Dest, forward_iterator_tag iteratorTag, _Swap_move_tag moveTag, _Range_checked_iterator_tag rangeTag)
	{
		while (_First != _Last)
		{
			_Last = (il*)((byte*)_Last - 28);
			_Dest = (il*)((byte*)_Dest - 28);
			Swap(_Dest, _Last);
		}
		return _Dest;
	}

	internal unsafe static void Swap(il* _Left, il* _Right)
	{
		SwapCore(_Left, _Right);
	}

	internal unsafe static void SwapCore(il* _Left, il* _Right)
	{
		// The work is done by fnh, so Swap and SwapCore for il only pass their arguments through.
		fnh(_Left, _Right);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DocLevel_lt(CProFileDocument* x, CProFileDocument* y)
	{
		byte result;
		if (fht(x) < fht(y))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (result != 0) ? true : false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DocId_lt(CProFileDocument* x, CProFileDocument* y)
	{
		byte result;
		if (fez(x) < fez(y))
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (result != 0) ? true : false;
	}

	/// <summary>
	/// Always runs feb on the document first, and frees its memory only when bit 0 of flags is set,
	/// so a caller can tear an object down without releasing it. The original address is returned
	/// in both cases, even after delete.
	/// </summary>
	internal unsafe static void* DestroyDocument(CProFileDocument* document, uint flags)
	{
		feb(document);
		if ((flags & 1) != 0)
		{
			delete(document);
		}
		return document;
	}

	/// <summary>
	/// Moves the list cursor (int at offset 4) back before reading, so the cursor changes even when
	/// null is returned. Null comes back if the vector at offset 8 is empty or the new index is
	/// below zero or not below the count; for example, with the cursor at 0 it becomes -1 and the
	/// result is null.
	/// </summary>
	internal unsafe static CProFileDocument* PreviousDocument(CDocumentList* list)
	{
		*(int*)((byte*)list + 4) -= 1;
		CProFileDocument* result;
		if (dxa((jn*)((byte*)list + 8)) != 0 && *(int*)((byte*)list + 4) >= 0 && (uint)*(int*)((byte*)list + 4) < dxa((jn*)((byte*)list + 8)))
		{
			result = *(CProFileDocument**)ElementAt((jn*)((byte*)list + 8), (uint)*(int*)((byte*)list + 4));
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// Moves the cursor forward and returns the document pointer stored at the new index, or null
	/// if the list is empty or the index has reached the count. With 3 documents and the cursor at
	/// 2, it becomes 3 and null is returned, which is the end signal the loops below rely on. The
	/// unsigned cast also turns a negative index into a large value that fails the test.
	/// </summary>
	internal unsafe static CProFileDocument* NextDocument(CDocumentList* list)
	{
		*(int*)((byte*)list + 4) += 1;
		CProFileDocument* result;
		if (dxa((jn*)((byte*)list + 8)) != 0 && (uint)*(int*)((byte*)list + 4) < dxa((jn*)((byte*)list + 8)))
		{
			result = *(CProFileDocument**)ElementAt((jn*)((byte*)list + 8), (uint)*(int*)((byte*)list + 4));
		}
		else
		{
			result = null;
		}
		return result;
	}

	internal unsafe static int GetDocumentCount(CDocumentList* list)
	{
		int result = (int)dxa((jn*)((byte*)list + 8));
		return result;
	}

	/// <summary>
	/// Starts from the document ely returns, calls fgt on each, and moves on with NextDocument
	/// until it returns null. Because the list's own cursor drives the walk, calling anything that
	/// moves that cursor inside the loop would change which documents are visited.
	/// </summary>
	internal unsafe static void ApplyActionToDocuments(CDocumentList* list, int iTypeOfAction)
	{
		CProFileDocument* ptr = ely(list);
		while (ptr != null)
		{
			fgt(ptr, iTypeOfAction);
			ptr = NextDocument(list);
		}
	}

	/// <summary>
	/// Walks the list the same way as ApplyActionToDocuments but calls fgs on each document.
	/// </summary>
	internal unsafe static void ApplyActionToDocumentsAlternate(CDocumentList* list, int iTypeOfAction)
	{
		CProFileDocument* ptr = ely(list);
		while (ptr != null)
		{
			fgs(ptr, iTypeOfAction);
			ptr = NextDocument(list);
		}
	}

	/// <summary>
	/// Documents for which fgg returns nonzero get iOK; every other document gets 0, so a document
	/// is never left with a stale value after this walk.
	/// </summary>
	internal unsafe static void SetOkForDocuments(CDocumentList* list, int iOK)
	{
		CProFileDocument* ptr = ely(list);
		while (ptr != null)
		{
			if (fgg(ptr) != 0)
			{
				fgu(ptr, iOK);
			}
			else
			{
				fgu(ptr, 0);
			}
			ptr = NextDocument(list);
		}
	}

	/// <summary>
	/// Writes the int at offset 96 and returns what is read back from that field, which is the
	/// value just stored.
	/// </summary>
	internal unsafe static int SetDocumentFlag(CProFileDocument* document, int iFlag)
	{
		*(int*)((byte*)document + 96) = iFlag;
		int result = *(int*)((byte*)document + 96);
		return result;
	}

	internal unsafe static int GetDocumentFlag(CProFileDocument* document)
	{
		int result = *(int*)((byte*)document + 96);
		return result;
	}

	/// <summary>
	/// The load status is the first int of the document, at offset 0.
	/// </summary>
	internal unsafe static void SetLoadStatus(CProFileDocument* document, int iLoadStatus)
	{
		*(int*)document = iLoadStatus;
	}

	internal unsafe static int GetLoadStatus(CProFileDocument* document)
	{
		int result = *(int*)document;
		return result;
	}

	/// <summary>
	/// The parent phantom document id (offset 88) and part id (offset 84) are separate fields and
	/// must be set one by one.
	/// </summary>
	internal unsafe static void SetParentPhantomDocumentId(CProFileDocument* document, int iDocIDParentPhantom)
	{
		*(int*)((byte*)document + 88) = iDocIDParentPhantom;
	}

	internal unsafe static int GetParentPhantomDocumentId(CProFileDocument* document)
	{
		int result = *(int*)((byte*)document + 88);
		return result;
	}

	internal unsafe static void SetParentPhantomPartId(CProFileDocument* document, int iPartIDParentPhantom)
	{
		*(int*)((byte*)document + 84) = iPartIDParentPhantom;
	}

	internal unsafe static int GetParentPhantomPartId(CProFileDocument* document)
	{
		int result = *(int*)((byte*)document + 84);
		return result;
	}

	internal unsafe static void SetHasWindow(CProFileDocument* document, int iHasWindow)
	{
		*(int*)((byte*)document + 80) = iHasWindow;
	}

	internal unsafe static int GetHasWindow(CProFileDocument* document)
	{
		int result = *(int*)((byte*)document + 80);
		return result;
	}

	/// <summary>
	/// The referenced count (offset 76) is only read and written here; nothing in this code raises
	/// or lowers it.
	/// </summary>
	internal unsafe static int GetReferencedCount(CProFileDocument* document)
	{
		int result = *(int*)((byte*)document + 76);
		return result;
	}

	internal unsafe static void SetReferencedCount(CProFileDocument* document, int iIn)
	{
		*(int*)((byte*)document + 76) = iIn;
	}

	/// <summary>
	/// The material part id is at offset 68 and the design part id at offset 72; the getters and
	/// setters below use the same pair of offsets.
	/// </summary>
	internal unsafe static int GetMaterialPartId(CProFileDocument* document)
	{
		int result = *(int*)((byte*)document + 68);
		return result;
	}

	internal unsafe static int GetDesignPartId(CProFileDocument* document)
	{
		int result = *(int*)((byte*)document + 72);
		return result;
	}

	internal unsafe static void SetDesignPartId(CProFileDocument* document, int iPartID)
	{
		*(int*)((byte*)document + 72) = iPartID;
	}

	internal unsafe static void SetMaterialPartId(CProFileDocument* document, int iPartID)
	{
		*(int*)((byte*)document + 68) = iPartID;
	}

	/// <summary>
	/// Index checks against the dxa count, then adds _Pos times 4 to the start address held at
	/// offset 12 of the vector. For position 2 with start 0x1000, the element is at 0x1008. An
	/// index at or past the count is sent to _invalid_parameter_noinfo.
	/// </summary>
	internal unsafe static CProFileDocument** ElementAt(jn* vector, uint _Pos)
	{
		if (_Pos >= dxa(vector))
		{
			_invalid_parameter_noinfo();
		}
		CProFileDocument** result = (CProFileDocument**)(*(int*)((byte*)vector + 12) + (int)(_Pos * 4));
		return result;
	}

	/// <summary>
	/// Same checked indexing as above, for an int vector whose count comes from dzi.
	/// </summary>
	internal unsafe static int* ElementAt(js* vector, uint _Pos)
	{
		if (_Pos >= dzi(vector))
		{
			_invalid_parameter_noinfo();
		}
		int* result = (int*)(*(int*)((byte*)vector + 12) + (int)(_Pos * 4));
		return result;
	}

	/// <summary>
	/// Wrapper iterators reuse the hz and ig code by reinterpreting their own pointer, so both
	/// layouts must share the same fields and offsets.
	/// </summary>
	internal unsafe static lu* InitIterator(lu* iterator)
	{
		InitIterator((hz*)iterator);
		return iterator;
	}

	internal unsafe static CProFileDocument** Dereference(lu* iterator)
	{
		CProFileDocument** result = Dereference((hz*)iterator);
		return result;
	}

	internal unsafe static lz* InitIterator(lz* iterator)
	{
		InitIterator((ig*)iterator);
		return iterator;
	}

	internal unsafe static int* Dereference(lz* iterator)
	{
		int* result = Dereference((ig*)iterator);
		return result;
	}

	internal unsafe static CProFileDocument** UninitializedFill(jn* vector, CProFileDocument** _Ptr, uint _Count, CProFileDocument** _Val)
	{
		eqh(_Ptr, _Count, _Val, (ka*)((byte*)vector + 8));
		CProFileDocument** result = (CProFileDocument**)((byte*)_Ptr + (int)(_Count * 4));
		return result;
	}

	internal unsafe static ka* GetAllocator(ka* allocator)
	{
		return allocator;
	}

	internal unsafe static int* UninitializedFill(js* vector, int* _Ptr, uint _Count, int* _Val)
	{
		eqi(_Ptr, _Count, _Val, (ku*)((byte*)vector + 8));
		int* result = (int*)((byte*)_Ptr + (int)(_Count * 4));
		return result;
	}

	internal unsafe static ku* GetAllocator(ku* allocator)
	{
		return allocator;
	}

	internal unsafe static lu* Increment(lu* iterator)
	{
		Increment((hz*)iterator);
		lu* result = iterator;
		return result;
	}

	internal unsafe static lu* Decrement(lu* iterator)
	{
		Decrement((hz*)iterator);
		lu* result = iterator;
		return result;
	}

	internal unsafe static lu* Advance(lu* iterator, int _Off)
	{
		Advance((hz*)iterator, _Off);
		lu* result = iterator;
		return result;
	}

	internal unsafe static lu* Retreat(lu* iterator, int _Off)
	{
		lu* result = Advance(iterator, -_Off);
		return result;
	}

	/// <summary>
	/// Runs ecb on the iterator base first, then sets the current address at offset 4 to zero, so a
	/// freshly set-up iterator points at no element.
	/// </summary>
	internal unsafe static hz* InitIterator(hz* iterator)
	{
		ecb((mc*)iterator);
		*(int*)((byte*)iterator + 4) = 0;
		return iterator;
	}

	/// <summary>
	/// Checks that dsw accepts the iterator and that its current address is below the end address
	/// (offset 16 of the container ekh returns). The returned value is that address, so writing
	/// through it changes the vector in place.
	/// </summary>
	internal unsafe static CProFileDocument** Dereference(hz* iterator)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16))
		{
			_invalid_parameter_noinfo();
		}
		CProFileDocument** result = (CProFileDocument**)*(int*)((byte*)iterator + 4);
		return result;
	}

	/// <summary>
	/// Subtracts the current addresses and shifts right by 2 to count 4-byte elements; for 0x1010
	/// minus 0x1004 the result is 3. The result is negative when iterator is before _Right. Both
	/// dsw and dsv must accept the pair or _invalid_parameter_noinfo is called.
	/// </summary>
	internal unsafe static int Distance(hz* iterator, hz* _Right)
	{
		if (!dsw((_Iterator_base_aux*)iterator) || !dsv((_Iterator_base_aux*)iterator, (_Iterator_base_aux*)_Right))
		{
			_invalid_parameter_noinfo();
		}
		int result = *(int*)((byte*)iterator + 4) - *(int*)((byte*)_Right + 4) >> 2;
		return result;
	}

	internal unsafe static lz* Increment(lz* iterator)
	{
		Increment((ig*)iterator);
		lz* result = iterator;
		return result;
	}

	internal unsafe static ig* InitIterator(ig* iterator)
	{
		ecg((mh*)iterator);
		*(int*)((byte*)iterator + 4) = 0;
		return iterator;
	}

	internal unsafe static int* Dereference(ig* iterator)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16))
		{
			_invalid_parameter_noinfo();
		}
		int* result = (int*)*(int*)((byte*)iterator + 4);
		return result;
	}

	/// <summary>
	/// Refuses to step when the iterator already sits at the end address; otherwise moves the
	/// address forward by one 4-byte element.
	/// </summary>
	internal unsafe static hz* Increment(hz* iterator)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((byte*)iterator + 4) += 4;
		hz* result = iterator;
		return result;
	}

	/// <summary>
	/// The lower bound is the container's start address at offset 12: an iterator already at the
	/// first element cannot step back.
	/// </summary>
	internal unsafe static hz* Decrement(hz* iterator)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)*(int*)((byte*)iterator + 4) <= (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 12))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((byte*)iterator + 4) -= 4;
		hz* result = iterator;
		return result;
	}

	/// <summary>
	/// The target address is current plus _Off times 4 and must lie in [start, end], with end
	/// itself allowed. For example, from 0x2008 an offset of -2 gives 0x2000, which is accepted
	/// only if the start is at or below 0x2000. The check compares unsigned values before the
	/// address is changed.
	/// </summary>
	internal unsafe static hz* Advance(hz* iterator, int _Off)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((byte*)iterator + 4) + _Off * 4) > (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16) || (uint)(*(int*)((byte*)iterator + 4) + _Off * 4) < (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 12))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((byte*)iterator + 4) += _Off * 4;
		hz* result = iterator;
		return result;
	}

	/// <summary>
	/// Same forward step as the hz version, for int element iterators.
	/// </summary>
	internal unsafe static ig* Increment(ig* iterator)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((byte*)iterator + 4) += 4;
		ig* result = iterator;
		return result;
	}

	internal unsafe static int Distance(ig* iterator, ig* _Right)
	{
		if (!dsw((_Iterator_base_aux*)iterator) || !dsv((_Iterator_base_aux*)iterator, (_Iterator_base_aux*)_Right))
		{
			_invalid_parameter_noinfo();
		}
		int result = *(int*)((byte*)iterator + 4) - *(int*)((byte*)_Right + 4) >> 2;
		return result;
	}

	internal unsafe static lz* Advance(lz* iterator, int _Off)
	{
		Advance((ig*)iterator, _Off);
		lz* result = iterator;
		return result;
	}

	internal unsafe static ig* Advance(ig* iterator, int _Off)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((byte*)iterator + 4) + _Off * 4) > (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16) || (uint)(*(int*)((byte*)iterator + 4) + _Off * 4) < (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 12))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((byte*)iterator + 4) += _Off * 4;
		ig* result = iterator;
		return result;
	}

	/// <summary>
	/// Copies the range through eqo using the allocator stored at offset 8 of the vector, and
	/// returns eqo's result.
	/// </summary>
	internal unsafe static CProFileDocument** UninitializedCopy(jn* vector, CProFileDocument** _First, CProFileDocument** _Last, CProFileDocument** _Ptr)
	{
		CProFileDocument** result = eqo(_First, _Last, _Ptr, (ka*)((byte*)vector + 8));
		return result;
	}

	internal unsafe static int* UninitializedCopy(js* vector, int* _First, int* _Last, int* _Ptr)
	{
		int* result = equ(_First, _Last, _Ptr, (ku*)((byte*)vector + 8));
		return result;
	}

	/// <summary>
	/// Treats the lu iterator as an hz so both sides use the same Distance checks.
	/// </summary>
	internal unsafe static int Distance(lu* iterator, hz* _Right)
	{
		int result = Distance((hz*)iterator, _Right);
		return result;
	}

	internal unsafe static CProFileDocument** UnwrapIterator(lu* _It)
	{
		CProFileDocument** result = UnwrapIterator(_It, default(_Different_checked_iterator_base_type_tag));
		return result;
	}

	/// <summary>
	/// Writes the value in *_Val into each slot of [_First, _Last), 4 bytes at a time; an empty
	/// range writes nothing. Only the pointer value is copied, so every slot ends up pointing at
	/// the same document.
	/// </summary>
	internal unsafe static void Fill(CProFileDocument** _First, CProFileDocument** _Last, CProFileDocument** _Val)
	{
		while (_First != _Last)
		{
			*(int*)_First = *(int*)_Val;
			_First = (CProFileDocument**)((byte*)_First + 4);
		}
	}

	/// <summary>
	/// The return value carries only its type; it is always a default instance.
	/// </summary>
	internal unsafe static _Undefined_move_tag MoveCategory(CProFileDocument*** pointer)
	{
		_Undefined_move_tag result = default(_Undefined_move_tag);
		return result;
	}

	internal unsafe static void UninitializedFillN(CProFileDocument** _First, uint _Count, CProFileDocument** _Val, ka* allocator, _Scalar_ptr_iterator_tag iteratorTag, _Range_checked_iterator_tag rangeTag)
	{
		erf(_First, _Count, _Val);
	}

	internal unsafe static void UninitializedFillN(int* _First, uint _Count, int* _Val, ku* allocator, _Scalar_ptr_iterator_tag iteratorTag, _Range_checked_iterator_tag rangeTag)
	{
		erg(_First, _Count, _Val);
	}

	internal unsafe static void Fill(int* _First, int* _Last, int* _Val)
	{
		while (_First != _Last)
		{
			*_First = *_Val;
			_First = (int*)((byte*)_First + 4);
		}
	}

	internal unsafe static _Undefined_move_tag MoveCategory(int** pointer)
	{
		_Undefined_move_tag result = default(_Undefined_move_tag);
		return result;
	}

	internal unsafe static CProFileDocument** UnwrapIterator(lu* _It, _Different_checked_iterator_base_type_tag baseTag)
	{
		CProFileDocument** result = RawPointer(_It);
		return result;
	}

	internal unsafe static CProFileDocument** UninitializedMove(CProFileDocument** _First, CProFileDocument** _Last, CProFileDocument** _Dest, ka* _Al, _Undefined_move_tag moveTag, _Range_checked_iterator_tag rangeTag)
	{
		CProFileDocument** result = egn(_First, _Last, _Dest, _Al);
		return result;
	}

	/// <summary>
	/// Counts elements as the byte distance over 4, then places the block so that it ends at _Dest.
	/// For a 3-element range the copy starts 12 bytes before _Dest. memmove_s is used because the
	/// ranges may overlap. With an empty range nothing is copied and _Dest is returned.
	/// </summary>
	internal unsafe static CProFileDocument** CopyBackward(CProFileDocument** _First, CProFileDocument** _Last, CProFileDocument** _Dest, random_access_iterator_tag iteratorTag, _Scalar_ptr_iterator_tag pointerTag, _Range_checked_iterator_tag rangeTag)
	{
		int num = (int)((byte*)_Last - (byte*)_First >> 2);
		CProFileDocument** ptr = (CProFileDocument**)((byte*)_Dest - num * 4);
		if (num > 0)
		{
			memmove_s(ptr, (uint)(num * 4), _First, (uint)(num * 4));
		}
		return ptr;
	}

	internal unsafe static int* UninitializedMove(int* _First, int* _Last, int* _Dest, ku* _Al, _Undefined_move_tag moveTag, _Range_checked_iterator_tag rangeTag)
	{
		int* result = ehr(_First, _Last, _Dest, _Al);
		return result;
	}

	internal unsafe static int* CopyBackward(int* _First, int* _Last, int* _Dest, random_access_iterator_tag iteratorTag, _Scalar_ptr_iterator_tag pointerTag, _Range_checked_iterator_tag rangeTag)
	{
		int num = (int)((byte*)_Last - (byte*)_First >> 2);
		int* ptr = (int*)((byte*)_Dest - num * 4);
		if (num > 0)
		{
			memmove_s(ptr, (uint)(num * 4), _First, (uint)(num * 4));
		}
		return ptr;
	}

	/// <summary>
	/// Reads the current address at offset 4 with no validity or bounds check, unlike Dereference.
	/// </summary>
	internal unsafe static CProFileDocument** RawPointer(lu* iterator)
	{
		CProFileDocument** result = (CProFileDocument**)*(int*)((byte*)iterator + 4);
		return result;
	}

	/// <summary>
	/// Stores the two pointer values in consecutive 4-byte slots of the pair, first at offset 0 and
	/// second at offset 4.
	/// </summary>
	internal unsafe static pj* InitPair(pj* pair, CProFileDocument*** _Val1, CProFileDocument*** _Val2)
	{
		*(int*)pair = *(int*)_Val1;
		*(int*)((byte*)pair + 4) = *(int*)_Val2;
		return pair;
	}

	internal unsafe static void Swap(CProFileDocument** _Left, CProFileDocument** _Right)
	{
		SwapCore(_Left, _Right);
	}

	/// <summary>
	/// DistanceType, ValueType and IteratorCategory return null or their own argument; only the
	/// type of the result carries information.
	/// </summary>
	internal unsafe static int* DistanceType(CProFileDocument** pointer)
	{
		int* result = null;
		return result;
	}

	internal unsafe static CProFileDocument** ValueType(CProFileDocument** pointer)
	{
		CProFileDocument** result = null;
		return result;
	}

	internal unsafe static random_access_iterator_tag* IteratorCategory(random_access_iterator_tag* tag, CProFileDocument*** pointer)
	{
		return tag;
	}

	internal unsafe static random_access_iterator_tag* IteratorCategory(random_access_iterator_tag* tag, int** pointer)
	{
		return tag;
	}

	/// <summary>
	/// Leaves the slots alone when both addresses are the same; otherwise exchanges the two stored
	/// document pointers through a temporary.
	/// </summary>
	internal unsafe static void SwapCore(CProFileDocument** _Left, CProFileDocument** _Right)
	{
		if (_Left != _Right)
		{
			CProFileDocument* objDocument = *_Left;
			*_Left = *_Right;
			*_Right = objDocument;
		}
	}

	/// <summary>
	/// Counts down from _Count, writing one 4-byte value each time; a count of zero writes nothing
	/// and leaves _First unchanged.
	/// </summary>
	internal unsafe static void FillN(CProFileDocument** _First, uint _Count, CProFileDocument** _Val, _Range_checked_iterator_tag rangeTag)
	{
		while (0u < _Count)
		{
			*(int*)_First = *(int*)_Val;
			_Count--;
			_First = (CProFileDocument**)((byte*)_First + 4);
		}
	}

	internal unsafe static void FillN(int* _First, uint _Count, int* _Val, _Range_checked_iterator_tag rangeTag)
	{
		while (0u < _Count)
		{
			*_First = *_Val;
			_Count--;
			_First = (int*)((byte*)_First + 4);
		}
	}

	/// <summary>
	/// Follows the same rule as DestroyDocument: euq always runs, delete only when bit 0 of flags
	/// is set, and the address is returned either way.
	/// </summary>
	internal unsafe static void* DestroyStructureItem(CDocumentStructureItem* item, uint flags)
	{
		euq(item);
		if ((flags & 1) != 0)
		{
			delete(item);
		}
		return item;
	}

	/// <summary>
	/// Checked indexing for the structure-item vector, with the count taken from dxm and the start
	/// address read from offset 12.
	/// </summary>
	internal unsafe static CDocumentStructureItem** ElementAt(jo* vector, uint _Pos)
	{
		if (_Pos >= dxm(vector))
		{
			_invalid_parameter_noinfo();
		}
		CDocumentStructureItem** result = (CDocumentStructureItem**)(*(int*)((byte*)vector + 12) + (int)(_Pos * 4));
		return result;
	}

	internal unsafe static lv* InitIterator(lv* iterator)
	{
		InitIterator((ia*)iterator);
		return iterator;
	}

	internal unsafe static CDocumentStructureItem** Dereference(lv* iterator)
	{
		CDocumentStructureItem** result = Dereference((ia*)iterator);
		return result;
	}

	/// <summary>
	/// Fills through eub with the allocator at offset 8 of the vector, then returns the address
	/// just past the filled block, _Ptr plus _Count times 4.
	/// </summary>
	internal unsafe static CDocumentStructureItem** UninitializedFill(jo* vector, CDocumentStructureItem** _Ptr, uint _Count, CDocumentStructureItem** _Val)
	{
		eub(_Ptr, _Count, _Val, (ke*)((byte*)vector + 8));
		CDocumentStructureItem** result = (CDocumentStructureItem**)((byte*)_Ptr + (int)(_Count * 4));
		return result;
	}

	internal unsafe static ke* GetAllocator(ke* allocator)
	{
		return allocator;
	}

	internal unsafe static lv* Increment(lv* iterator)
	{
		Increment((ia*)iterator);
		lv* result = iterator;
		return result;
	}

	internal unsafe static ia* InitIterator(ia* iterator)
	{
		ecc((md*)iterator);
		*(int*)((byte*)iterator + 4) = 0;
		return iterator;
	}

	/// <summary>
	/// Same checks as the hz Dereference: the iterator must pass dsw and sit before the end
	/// address.
	/// </summary>
	internal unsafe static CDocumentStructureItem** Dereference(ia* iterator)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16))
		{
			_invalid_parameter_noinfo();
		}
		CDocumentStructureItem** result = (CDocumentStructureItem**)*(int*)((byte*)iterator + 4);
		return result;
	}

	/// <summary>
	/// Retreating by n is advancing by -n, so the same bounds check covers both directions.
	/// </summary>
	internal unsafe static lv* Retreat(lv* iterator, int _Off)
	{
		lv* result = Advance(iterator, -_Off);
		return result;
	}

	internal unsafe static ia* Increment(ia* iterator)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((byte*)iterator + 4) += 4;
		ia* result = iterator;
		return result;
	}

	internal unsafe static int Distance(ia* iterator, ia* _Right)
	{
		if (!dsw((_Iterator_base_aux*)iterator) || !dsv((_Iterator_base_aux*)iterator, (_Iterator_base_aux*)_Right))
		{
			_invalid_parameter_noinfo();
		}
		int result = *(int*)((byte*)iterator + 4) - *(int*)((byte*)_Right + 4) >> 2;
		return result;
	}

	internal unsafe static lv* Advance(lv* iterator, int _Off)
	{
		Advance((ia*)iterator, _Off);
		lv* result = iterator;
		return result;
	}

	/// <summary>
	/// Target address is current plus _Off times 4 and must stay between the container's start and
	/// end addresses.
	/// </summary>
	internal unsafe static ia* Advance(ia* iterator, int _Off)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((byte*)iterator + 4) + _Off * 4) > (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16) || (uint)(*(int*)((byte*)iterator + 4) + _Off * 4) < (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 12))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((byte*)iterator + 4) += _Off * 4;
		ia* result = iterator;
		return result;
	}

	internal unsafe static CDocumentStructureItem** UninitializedCopy(jo* vector, CDocumentStructureItem** _First, CDocumentStructureItem** _Last, CDocumentStructureItem** _Ptr)
	{
		CDocumentStructureItem** result = eug(_First, _Last, _Ptr, (ke*)((byte*)vector + 8));
		return result;
	}

	internal unsafe static void UninitializedFillN(CDocumentStructureItem** _First, uint _Count, CDocumentStructureItem** _Val, ke* allocator, _Scalar_ptr_iterator_tag iteratorTag, _Range_checked_iterator_tag rangeTag)
	{
		euk(_First, _Count, _Val);
	}

	internal unsafe static void Fill(CDocumentStructureItem** _First, CDocumentStructureItem** _Last, CDocumentStructureItem** _Val)
	{
		while (_First != _Last)
		{
			*(int*)_First = *(int*)_Val;
			_First = (CDocumentStructureItem**)((byte*)_First + 4);
		}
	}

	internal unsafe static _Undefined_move_tag MoveCategory(CDocumentStructureItem*** pointer)
	{
		_Undefined_move_tag result = default(_Undefined_move_tag);
		return result;
	}

	internal unsafe static CDocumentStructureItem** UninitializedMove(CDocumentStructureItem** _First, CDocumentStructureItem** _Last, CDocumentStructureItem** _Dest, ke* _Al, _Undefined_move_tag moveTag, _Range_checked_iterator_tag rangeTag)
	{
		CDocumentStructureItem** result = egt(_First, _Last, _Dest, _Al);
		return result;
	}

	/// <summary>
	/// Same overlap-safe backward copy as for document pointers, using memmove_s on the whole
	/// block.
	/// </summary>
	internal unsafe static CDocumentStructureItem** CopyBackward(CDocumentStructureItem** _First, CDocumentStructureItem** _Last, CDocumentStructureItem** _Dest, random_access_iterator_tag iteratorTag, _Scalar_ptr_iterator_tag pointerTag, _Range_checked_iterator_tag rangeTag)
	{
		int num = (int)((byte*)_Last - (byte*)_First >> 2);
		CDocumentStructureItem** ptr = (CDocumentStructureItem**)((byte*)_Dest - num * 4);
		if (num > 0)
		{
			memmove_s(ptr, (uint)(num * 4), _First, (uint)(num * 4));
		}
		return ptr;
	}

	internal unsafe static random_access_iterator_tag* IteratorCategory(random_access_iterator_tag* tag, CDocumentStructureItem*** pointer)
	{
		return tag;
	}

	internal unsafe static void FillN(CDocumentStructureItem** _First, uint _Count, CDocumentStructureItem** _Val, _Range_checked_iterator_tag rangeTag)
	{
		while (0u < _Count)
		{
			*(int*)_First = *(int*)_Val;
			_Count--;
			_First = (CDocumentStructureItem**)((byte*)_First + 4);
		}
	}

	/// <summary>
	/// A structure item holds the document pointer at offset 0 and the parent document pointer at
	/// offset 4; the id, key and kind getters below pass these pointers on without checking for
	/// null.
	/// </summary>
	internal unsafe static CProFileDocument* GetDocument(CDocumentStructureItem* item)
	{
		CProFileDocument* result = *(CProFileDocument**)item;
		return result;
	}

	internal unsafe static int GetDocumentId(CDocumentStructureItem* item)
	{
		int result = fez(*(CProFileDocument**)item);
		return result;
	}

	internal unsafe static CProFileDocument* GetParentDocument(CDocumentStructureItem* item)
	{
		CProFileDocument* result = *(CProFileDocument**)((byte*)item + 4);
		return result;
	}

	internal unsafe static int GetParentDocumentId(CDocumentStructureItem* item)
	{
		int result = fez(*(CProFileDocument**)((byte*)item + 4));
		return result;
	}

	internal unsafe static uint GetDocumentKey(CDocumentStructureItem* item)
	{
		uint result = ffj(*(CProFileDocument**)item);
		return result;
	}

	internal unsafe static uint GetParentDocumentKey(CDocumentStructureItem* item)
	{
		uint result = ffj(*(CProFileDocument**)((byte*)item + 4));
		return result;
	}

	/// <summary>
	/// The BOM position is the int at offset 8; IncrementBomPosition adds one to it in place.
	/// </summary>
	internal unsafe static int GetBomPosition(CDocumentStructureItem* item)
	{
		int result = *(int*)((byte*)item + 8);
		return result;
	}

	internal unsafe static void IncrementBomPosition(CDocumentStructureItem* item)
	{
		*(int*)((byte*)item + 8) += 1;
	}

	internal unsafe static int GetDocumentKind(CDocumentStructureItem* item)
	{
		int result = ffx(GetDocument(item));
		return result;
	}

	internal unsafe static int GetParentDocumentKind(CDocumentStructureItem* item)
	{
		int result = ffx(GetParentDocument(item));
		return result;
	}

	/// <summary>
	/// The ignore-in-BOM value is at offset 12 and the item type at offset 16.
	/// </summary>
	internal unsafe static int GetIgnoreInBom(CDocumentStructureItem* item)
	{
		int result = *(int*)((byte*)item + 12);
		return result;
	}

	internal unsafe static void SetIgnoreInBom(CDocumentStructureItem* item, int iIgnoreInBOM)
	{
		*(int*)((byte*)item + 12) = iIgnoreInBOM;
	}

	internal unsafe static void SetParentDocument(CDocumentStructureItem* item, CProFileDocument* objDocument)
	{
		*(CProFileDocument**)((byte*)item + 4) = objDocument;
	}

	internal unsafe static void SetDocument(CDocumentStructureItem* item, CProFileDocument* objDocument)
	{
		*(CProFileDocument**)item = objDocument;
	}

	internal unsafe static int GetItemType(CDocumentStructureItem* item)
	{
		int result = *(int*)((byte*)item + 16);
		return result;
	}

	/// <summary>
	/// Resets the cursor at offset 24 to 0 before reading the first element through evv, so a later
	/// NextPart continues from index 1.
	/// </summary>
	internal unsafe static CPart* FirstPart(CPartList* partList)
	{
		*(int*)((byte*)partList + 24) = 0;
		CPart* result = *(CPart**)evv((jm*)partList);
		return result;
	}

	/// <summary>
	/// Sets the cursor to the count minus 1 and reads through evw; with an empty list the cursor
	/// becomes -1.
	/// </summary>
	internal unsafe static CPart* LastPart(CPartList* partList)
	{
		*(int*)((byte*)partList + 24) = (int)dwo((jm*)partList) - 1;
		CPart* result = *(CPart**)evw((jm*)partList);
		return result;
	}

	/// <summary>
	/// Moves the cursor forward and reads that element through the checked ElementAt, so an index
	/// at or past the count goes to _invalid_parameter_noinfo instead of returning null as
	/// NextDocument does.
	/// </summary>
	internal unsafe static CPart* NextPart(CPartList* partList)
	{
		*(int*)((byte*)partList + 24) += 1;
		CPart* result = *(CPart**)ElementAt((jm*)partList, (uint)*(int*)((byte*)partList + 24));
		return result;
	}

	internal unsafe static int GetPartCount(CPartList* partList)
	{
		int result = (int)dwo((jm*)partList);
		return result;
	}

	/// <summary>
	/// The part list's vector starts at offset 0 of the list, and the element start address is at
	/// offset 12 of that vector.
	/// </summary>
	internal unsafe static CPart** ElementAt(jm* vector, uint _Pos)
	{
		if (_Pos >= dwo(vector))
		{
			_invalid_parameter_noinfo();
		}
		CPart** result = (CPart**)(*(int*)((byte*)vector + 12) + (int)(_Pos * 4));
		return result;
	}

	/// <summary>
	/// Fills through ewj and returns the address just past the last element written.
	/// </summary>
	internal unsafe static CPart** UninitializedFill(jm* vector, CPart** _Ptr, uint _Count, CPart** _Val)
	{
		ewj(_Ptr, _Count, _Val, (jw*)((byte*)vector + 8));
		CPart** result = (CPart**)((byte*)_Ptr + (int)(_Count * 4));
		return result;
	}

	internal unsafe static jw* GetAllocator(jw* allocator)
	{
		return allocator;
	}

	internal unsafe static CPart** Dereference(ls* iterator)
	{
		CPart** result = Dereference((hy*)iterator);
		return result;
	}

	internal unsafe static ls* Advance(ls* iterator, int _Off)
	{
		Advance((hy*)iterator, _Off);
		ls* result = iterator;
		return result;
	}

	internal unsafe static ls* Retreat(ls* iterator, int _Off)
	{
		ls* result = Advance(iterator, -_Off);
		return result;
	}

	/// <summary>
	/// Read through the part iterator only after dsw accepts it and its address is below the end
	/// address.
	/// </summary>
	internal unsafe static CPart** Dereference(hy* iterator)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)*(int*)((byte*)iterator + 4) >= (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16))
		{
			_invalid_parameter_noinfo();
		}
		CPart** result = (CPart**)*(int*)((byte*)iterator + 4);
		return result;
	}

	/// <summary>
	/// Same checked move as the other Advance methods: the new address must stay within the
	/// container's start and end before it is stored.
	/// </summary>
	internal unsafe static hy* Advance(hy* iterator, int _Off)
	{
		if (!dsw((_Iterator_base_aux*)iterator))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((byte*)iterator + 4) + _Off * 4) > (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 16) || (uint)(*(int*)((byte*)iterator + 4) + _Off * 4) < (uint)*(int*)((byte*)ekh((_Iterator_base_aux*)iterator) + 12))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((byte*)iterator + 4) += _Off * 4;
		hy* result = iterator;
		return result;
	}
}
