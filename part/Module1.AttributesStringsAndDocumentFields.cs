/*
 * Supplies raw-memory helpers for a document and profile model that stores everything at fixed
 * byte offsets. The helpers cover fill, copy and move routines for arrays of 4-byte part and
 * attribute pointers and 24-byte string-vector elements, and checked iterators that keep an
 * element address at offset 4. Those iterators validate against bounds read through ekh at offsets
 * 12 and 16, and a failed check calls _invalid_parameter_noinfo. Thumbnail wrappers keep a
 * GCHandle as a 4-byte int in their first field and copy, assign, read or free it.
 * CProFileDocument accessors read or write ints, or return addresses of embedded strings, at fixed
 * offsets. The CSML helpers share a cursor at offset 8, so GetNextSmlData continues from whatever
 * GetFirstSmlData or GetLastSmlData last set.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Symeza.Profile.IntAPI.Client;

internal static partial class Module1
{
	/// <summary>
	/// Calls _invalid_parameter_noinfo when dsw fails for self or dsv fails for the pair, then
	/// computes the distance in elements between the two stored addresses.
	/// </summary>
	internal static unsafe int PartIteratorDistance(std.hy* self, std.hy* _Right)
	{
		if (!dsw((std._Iterator_base_aux*)self) || !dsv((std._Iterator_base_aux*)self, (std._Iterator_base_aux*)_Right))
		{
			_invalid_parameter_noinfo();
		}
		// Parts are 4-byte pointers, so the byte difference is shifted right by 2: addresses
		// 0x1010 and 0x1000 give 16 >> 2 = 4. The arithmetic shift keeps the sign, so a difference
		// of -16 gives -4.
		return (*(int*)((nint)self + 4) - *(int*)((nint)_Right + 4)) >> 2;
	}

	/// <summary>
	/// The allocator handed to ewo lives at offset 8 of the vector object.
	/// </summary>
	internal static unsafe CPart** UninitializedMovePartsInVector(std.jm* self, CPart** _First, CPart** _Last, CPart** _Ptr)
	{
		return ewo(_First, _Last, _Ptr, (std.jw*)((nint)self + 8));
	}

	/// <summary>
	/// Only range start, count and value are forwarded to ews; the allocator and tag arguments are
	/// not passed on.
	/// </summary>
	internal static unsafe void UninitializedFillPartsScalar(CPart** _First, uint _Count, CPart** _Val, std.jw* allocator, std._Scalar_ptr_iterator_tag iteratorTag, std._Range_checked_iterator_tag rangeTag)
	{
		ews(_First, _Count, _Val);
	}

	/// <summary>
	/// Writes the 4-byte value at _Val into every slot from _First up to but excluding _Last. Equal
	/// pointers write nothing. The loop stops only on exact equality, so _Last must be reachable
	/// from _First in 4-byte steps.
	/// </summary>
	internal static unsafe void FillParts(CPart** _First, CPart** _Last, CPart** _Val)
	{
		while ((nint)_First != (nint)_Last)
		{
			*(int*)_First = *(int*)_Val;
			_First = (CPart**)((nint)_First + 4);
		}
	}

	/// <summary>
	/// The returned tag carries no data; only its type reaches callers.
	/// </summary>
	internal static unsafe std._Undefined_move_tag GetPartMoveTag(CPart*** parts)
	{
		return default(std._Undefined_move_tag);
	}

	/// <summary>
	/// Forwards source range, destination and allocator to egh; the two tags are not passed on.
	/// </summary>
	internal static unsafe CPart** UninitializedMovePartsUndefined(CPart** _First, CPart** _Last, CPart** _Dest, std.jw* _Al, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag rangeTag)
	{
		return egh(_First, _Last, _Dest, _Al);
	}

	/// <summary>
	/// Copies [_First, _Last) so that the block ends right before _Dest and returns the block's new
	/// start. memmove_s tolerates overlap, which matters when elements shift toward higher
	/// addresses in the same array.
	/// </summary>
	internal static unsafe CPart** CopyPartsBackward(CPart** _First, CPart** _Last, CPart** _Dest, std.random_access_iterator_tag iteratorTag, std._Scalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag rangeTag)
	{
		int num = (int)((nint)_Last - (nint)_First) >> 2;
		// Example: _First 0x100 and _Last 0x10C give num 3, so result is _Dest minus 12 bytes.
		CPart** result = (CPart**)((nint)_Dest - num * 4);
		// A zero or negative count skips the copy, and result is then _Dest itself.
		if (num > 0)
		{
			memmove_s(result, (uint)(num * 4), _First, (uint)(num * 4));
		}
		return result;
	}

	/// <summary>
	/// Hands back the caller's tag pointer unchanged.
	/// </summary>
	internal static unsafe std.random_access_iterator_tag* GetPartIteratorCategory(std.random_access_iterator_tag* tag, CPart*** parts)
	{
		return tag;
	}

	/// <summary>
	/// Writes _Val into _Count consecutive 4-byte slots. The unsigned count is decremented before
	/// each write, so a count of 0 writes nothing and the loop always ends.
	/// </summary>
	internal static unsafe void FillPartsN(CPart** _First, uint _Count, CPart** _Val, std._Range_checked_iterator_tag rangeTag)
	{
		while (_Count > 0)
		{
			_Count--;
			*(int*)_First = *(int*)_Val;
			_First = (CPart**)((nint)_First + 4);
		}
	}

	/// <summary>
	/// Swaps the aux-container pointers first. fcv then receives the first int of each object after
	/// the swap.
	/// </summary>
	internal static unsafe void SwapContainerAux(std._Container_base_aux* self, std._Container_base_aux* _Right)
	{
		SwapAuxContainers((std._Aux_cont**)self, (std._Aux_cont**)_Right);
		fcv(*(int*)self, *(int*)_Right);
	}

	/// <summary>
	/// Copy construction delegates to CopyConstructThumbnailRoot, so the new wrapper gets its own
	/// GCHandle.
	/// </summary>
	[SpecialName]
	internal static unsafe FileThumbnailWrapper* CopyConstructThumbnailWrapper(FileThumbnailWrapper* self, FileThumbnailWrapper* _Right)
	{
		CopyConstructThumbnailRoot((qf*)self, (qf*)_Right);
		return self;
	}

	/// <summary>
	/// Assignment reuses self's existing handle and only retargets it.
	/// </summary>
	internal static unsafe FileThumbnailWrapper* AssignThumbnailWrapper(FileThumbnailWrapper* self, FileThumbnailWrapper* _Right)
	{
		AssignThumbnailRoot((qf*)self, (qf*)_Right);
		return self;
	}

	/// <summary>
	/// Thin pass-through to the Win32 ANSI CreateDirectoryA, which returns nonzero on success and
	/// zero on failure.
	/// </summary>
	internal static unsafe int CreateDirectory(sbyte* lpPathName, _SECURITY_ATTRIBUTES* lpSecurityAttributes)
	{
		return CreateDirectoryA(lpPathName, lpSecurityAttributes);
	}

	/// <summary>
	/// Runs elt on the object first, then releases the memory only when bit 0 of flags is set. self
	/// is returned either way, so after a freeing call the result must not be dereferenced.
	/// </summary>
	internal static unsafe void* DeleteDocumentList(CDocumentList* self, uint flags)
	{
		elt(self);
		if ((flags & 1) != 0)
		{
			delete(self);
		}
		return self;
	}

	/// <summary>
	/// Reads the int at offset 464 of CProfile.
	/// </summary>
	internal static unsafe int GetProfileValueAt464(CProfile* self)
	{
		return *(int*)((nint)self + 464);
	}

	/// <summary>
	/// Same teardown pattern as DeleteDocumentList, with fkp run before the optional delete.
	/// </summary>
	internal static unsafe void* DeleteThumbnailWrapper(FileThumbnailWrapper* self, uint flags)
	{
		fkp(self);
		if ((flags & 1) != 0)
		{
			delete(self);
		}
		return self;
	}

	/// <summary>
	/// Does nothing on an empty vector. Otherwise it passes dyz the last 28-byte element range
	/// [end-28, end) and then moves the end field at offset 16 back by 28. The range is taken
	/// before the end shrinks.
	/// </summary>
	internal static unsafe void PopBackString(std.jr* self)
	{
		if (!IsStringVectorEmpty(self))
		{
			dyz(self, *(int*)((nint)self + 16) - 28, *(int*)((nint)self + 16));
			*(int*)((nint)self + 16) = *(int*)((nint)self + 16) - 28;
		}
	}

	/// <summary>
	/// Reads _Right's handle, fetches its target and allocates a second GCHandle to the same
	/// object. Each wrapper then holds its own handle, and each must be freed separately through
	/// FreeThumbnailRoot.
	/// </summary>
	[SpecialName]
	internal static unsafe qf* CopyConstructThumbnailRoot(qf* self, qf* _Right)
	{
		nint num = new IntPtr(*(int*)_Right);
		*(void**)self = ((IntPtr)GCHandle.Alloc(((GCHandle)num).Target)).ToPointer();
		return self;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot. A later conversion of the zero slot to GCHandle throws
	/// InvalidOperationException rather than reaching a freed handle.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void FreeThumbnailRoot(qf* self)
	{
		nint m = new IntPtr(*(int*)self);
		((GCHandle)m).Free();
		*(int*)self = 0;
	}

	/// <summary>
	/// Reads _Right's target and stores it into self's existing handle, so self must already hold
	/// an allocated handle. Self-assignment just rewrites the same target.
	/// </summary>
	internal static unsafe qf* AssignThumbnailRoot(qf* self, qf* _Right)
	{
		FileThumbnail fileThumbnail = GetThumbnail(_Right);
		nint m = new IntPtr(*(int*)self);
		GCHandle handle = (GCHandle)m;
		handle.Target = fileThumbnail;
		return self;
	}

	/// <summary>
	/// Delegates to InitStringConstIterator, which clears the element address.
	/// </summary>
	internal static unsafe std.ly* InitStringIterator(std.ly* self)
	{
		InitStringConstIterator((std.ie*)self);
		return self;
	}

	/// <summary>
	/// Returns the element address after the const version's checks.
	/// </summary>
	internal static unsafe std.il* DerefStringIterator(std.ly* self)
	{
		return DerefStringConstIterator((std.ie*)self);
	}

	/// <summary>
	/// Same wrapping as InitStringIterator, for string-vector iterators.
	/// </summary>
	internal static unsafe std.ma* InitStringVectorIterator(std.ma* self)
	{
		InitStringVectorConstIterator((std.ih*)self);
		return self;
	}

	internal static unsafe std.jr* DerefStringVectorIterator(std.ma* self)
	{
		return DerefStringVectorConstIterator((std.ih*)self);
	}

	/// <summary>
	/// Same wrapping, for attribute iterators.
	/// </summary>
	internal static unsafe std.lw* InitAttributeIterator(std.lw* self)
	{
		InitAttributeConstIterator((std.ib*)self);
		return self;
	}

	internal static unsafe CAttribute** DerefAttributeIterator(std.lw* self)
	{
		return DerefAttributeConstIterator((std.ib*)self);
	}

	/// <summary>
	/// Fills through fcw with the allocator at offset 8. It returns the address just past the
	/// filled block, _Ptr + _Count*4, so 3 elements give _Ptr + 12.
	/// </summary>
	internal static unsafe CAttribute** UninitializedFillAttributesInVector(std.jp* self, CAttribute** _Ptr, uint _Count, CAttribute** _Val)
	{
		fcw(_Ptr, _Count, _Val, (std.ki*)((nint)self + 8));
		return (CAttribute**)((nint)_Ptr + (_Count << 2));
	}

	/// <summary>
	/// Returns the same allocator pointer it was given.
	/// </summary>
	internal static unsafe std.ki* CopyAttributeAllocator(std.ki* allocator)
	{
		return allocator;
	}

	/// <summary>
	/// True only when dyw yields 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsStringVectorEmpty(std.jr* self)
	{
		return dyw(self) == 0;
	}

	/// <summary>
	/// Like the attribute fill, but elements are 24 bytes: _Count 2 returns _Ptr + 48.
	/// </summary>
	internal static unsafe std.jr* UninitializedFillStringVectorsInVector(std.jt* self, std.jr* _Ptr, uint _Count, std.jr* _Val)
	{
		fcx(_Ptr, _Count, _Val, (std.ky*)((nint)self + 8));
		return (std.jr*)((nint)_Ptr + _Count * 24);
	}

	internal static unsafe std.ky* CopyStringVectorAllocator(std.ky* allocator)
	{
		return allocator;
	}

	/// <summary>
	/// Turns the stored int back into a GCHandle and casts its target. A target that is not a
	/// FileThumbnail makes the cast throw InvalidCastException.
	/// </summary>
	internal static unsafe FileThumbnail GetThumbnail(qf* self)
	{
		nint m = new IntPtr(*(int*)self);
		return (FileThumbnail)((GCHandle)m).Target;
	}

	/// <summary>
	/// Returns self so increments can be chained.
	/// </summary>
	internal static unsafe std.ly* IncrementStringIterator(std.ly* self)
	{
		IncrementStringConstIterator((std.ie*)self);
		return self;
	}

	/// <summary>
	/// ecf runs first, then the element address at offset 4 is set to 0, so a new iterator points
	/// at no element.
	/// </summary>
	internal static unsafe std.ie* InitStringConstIterator(std.ie* self)
	{
		ecf((std.mg*)self);
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	/// <summary>
	/// Requires dsw to pass and the element address to be below the end address stored at offset 16
	/// of the container that ekh yields. The stored address itself is returned.
	/// </summary>
	internal static unsafe std.il* DerefStringConstIterator(std.ie* self)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		// The comparison is unsigned, and an address equal to end counts as out of range because
		// end is one past the last element.
		if ((uint)(*(int*)((nint)self + 4)) >= (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)))
		{
			_invalid_parameter_noinfo();
		}
		return *(std.il**)((nint)self + 4);
	}

	internal static unsafe std.ma* IncrementStringVectorIterator(std.ma* self)
	{
		IncrementStringVectorConstIterator((std.ih*)self);
		return self;
	}

	/// <summary>
	/// Same setup as InitStringConstIterator, with ech in place of ecf.
	/// </summary>
	internal static unsafe std.ih* InitStringVectorConstIterator(std.ih* self)
	{
		ech((std.mi*)self);
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	/// <summary>
	/// Same two checks as DerefStringConstIterator, returning a string-vector element address.
	/// </summary>
	internal static unsafe std.jr* DerefStringVectorConstIterator(std.ih* self)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((nint)self + 4)) >= (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)))
		{
			_invalid_parameter_noinfo();
		}
		return *(std.jr**)((nint)self + 4);
	}

	internal static unsafe std.lw* IncrementAttributeIterator(std.lw* self)
	{
		IncrementAttributeConstIterator((std.ib*)self);
		return self;
	}

	/// <summary>
	/// ecd runs, then the element address is cleared.
	/// </summary>
	internal static unsafe std.ib* InitAttributeConstIterator(std.ib* self)
	{
		ecd((std.me*)self);
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	/// <summary>
	/// Checked like the other dereferences; the result is the address of an attribute-pointer slot.
	/// </summary>
	internal static unsafe CAttribute** DerefAttributeConstIterator(std.ib* self)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((nint)self + 4)) >= (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)))
		{
			_invalid_parameter_noinfo();
		}
		return *(CAttribute***)((nint)self + 4);
	}

	/// <summary>
	/// Negates _Off and passes it to ekz.
	/// </summary>
	internal static unsafe std.ly* RetreatStringIterator(std.ly* self, int _Off)
	{
		return ekz(self, -_Off);
	}

	/// <summary>
	/// Rejects incrementing an iterator already at or past end. Stepping from the last element onto
	/// end is allowed. Elements here are 28 bytes wide, the same size PopBackString removes.
	/// </summary>
	internal static unsafe std.ie* IncrementStringConstIterator(std.ie* self)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((nint)self + 4)) >= (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 28;
		return self;
	}

	/// <summary>
	/// Same checks as the string increment, but the stride is 24 bytes.
	/// </summary>
	internal static unsafe std.ih* IncrementStringVectorConstIterator(std.ih* self)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((nint)self + 4)) >= (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 24;
		return self;
	}

	/// <summary>
	/// Byte difference divided by 24 gives the element count: 72 bytes give 3. C# division
	/// truncates toward zero for negative differences.
	/// </summary>
	internal static unsafe int StringVectorIteratorDistance(std.ih* self, std.ih* _Right)
	{
		if (!dsw((std._Iterator_base_aux*)self) || !dsv((std._Iterator_base_aux*)self, (std._Iterator_base_aux*)_Right))
		{
			_invalid_parameter_noinfo();
		}
		return (*(int*)((nint)self + 4) - *(int*)((nint)_Right + 4)) / 24;
	}

	/// <summary>
	/// Stride is 4 bytes, one attribute pointer.
	/// </summary>
	internal static unsafe std.ib* IncrementAttributeConstIterator(std.ib* self)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((nint)self + 4)) >= (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((nint)self + 4) = *(int*)((nint)self + 4) + 4;
		return self;
	}

	/// <summary>
	/// Same dsw/dsv checks as PartIteratorDistance, with a 4-byte stride applied as &gt;&gt; 2.
	/// </summary>
	internal static unsafe int AttributeIteratorDistance(std.ib* self, std.ib* _Right)
	{
		if (!dsw((std._Iterator_base_aux*)self) || !dsv((std._Iterator_base_aux*)self, (std._Iterator_base_aux*)_Right))
		{
			_invalid_parameter_noinfo();
		}
		return (*(int*)((nint)self + 4) - *(int*)((nint)_Right + 4)) >> 2;
	}

	internal static unsafe std.ma* AdvanceStringVectorIterator(std.ma* self, int _Off)
	{
		AdvanceStringVectorConstIterator((std.ih*)self, _Off);
		return self;
	}

	internal static unsafe std.lw* AdvanceAttributeIterator(std.lw* self, int _Off)
	{
		AdvanceAttributeConstIterator((std.ib*)self, _Off);
		return self;
	}

	/// <summary>
	/// The target address is current + _Off*24. It is accepted only within [begin at offset 12, end
	/// at offset 16] of the container, and reaching end is permitted. Example: begin 0x1000, end
	/// 0x1048, current 0x1018; _Off 2 lands on 0x1048 and passes, _Off 3 gives 0x1060 and fails.
	/// </summary>
	internal static unsafe std.ih* AdvanceStringVectorConstIterator(std.ih* self, int _Off)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((nint)self + 4) + _Off * 24) > (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)) || (uint)(*(int*)((nint)self + 4) + _Off * 24) < (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 12)))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((nint)self + 4) = *(int*)((nint)self + 4) + _Off * 24;
		return self;
	}

	/// <summary>
	/// Same bounds rule with a 4-byte stride. With begin 0x2000, end 0x2010 and current 0x2004,
	/// _Off -1 gives 0x2000 and passes, while _Off -2 gives 0x1FFC, which is below begin and fails.
	/// </summary>
	internal static unsafe std.ib* AdvanceAttributeConstIterator(std.ib* self, int _Off)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((nint)self + 4) + _Off * 4) > (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)) || (uint)(*(int*)((nint)self + 4) + _Off * 4) < (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 12)))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)((nint)self + 4) = *(int*)((nint)self + 4) + _Off * 4;
		return self;
	}

	/// <summary>
	/// Exchanges the two stored pointers; identical slot addresses skip the exchange.
	/// </summary>
	internal static unsafe void SwapAuxContainers(std._Aux_cont** _Left, std._Aux_cont** _Right)
	{
		if (_Left != _Right)
		{
			std._Aux_cont* ptr = *_Left;
			*_Left = *_Right;
			*_Right = ptr;
		}
	}

	/// <summary>
	/// Allocator taken from offset 8, as in the part and string-vector variants.
	/// </summary>
	internal static unsafe CAttribute** UninitializedMoveAttributesInVector(std.jp* self, CAttribute** _First, CAttribute** _Last, CAttribute** _Ptr)
	{
		return fdg(_First, _Last, _Ptr, (std.ki*)((nint)self + 8));
	}

	internal static unsafe std.jr* UninitializedMoveStringVectorsInVector(std.jt* self, std.jr* _First, std.jr* _Last, std.jr* _Ptr)
	{
		return fdk(_First, _Last, _Ptr, (std.ky*)((nint)self + 8));
	}

	/// <summary>
	/// Forwards range start, count and value to fdo; allocator and tags are not passed on.
	/// </summary>
	internal static unsafe void UninitializedFillAttributesScalar(CAttribute** _First, uint _Count, CAttribute** _Val, std.ki* allocator, std._Scalar_ptr_iterator_tag iteratorTag, std._Range_checked_iterator_tag rangeTag)
	{
		fdo(_First, _Count, _Val);
	}

	/// <summary>
	/// Same loop as FillParts, for attribute pointer slots.
	/// </summary>
	internal static unsafe void FillAttributes(CAttribute** _First, CAttribute** _Last, CAttribute** _Val)
	{
		while ((nint)_First != (nint)_Last)
		{
			*(int*)_First = *(int*)_Val;
			_First = (CAttribute**)((nint)_First + 4);
		}
	}

	internal static unsafe std._Undefined_move_tag GetAttributeMoveTag(CAttribute*** attributes)
	{
		return default(std._Undefined_move_tag);
	}

	/// <summary>
	/// Calls dvw for each 24-byte element with _Val as the second argument; an empty range makes no
	/// calls.
	/// </summary>
	internal static unsafe void FillStringVectors(std.jr* _First, std.jr* _Last, std.jr* _Val)
	{
		while ((nint)_First != (nint)_Last)
		{
			dvw(_First, _Val);
			_First = (std.jr*)((nint)_First + 24);
		}
	}

	/// <summary>
	/// This tag type matches the moveTag parameter of MoveStringVectorsBackward, which moves by
	/// swapping.
	/// </summary>
	internal static unsafe std._Swap_move_tag GetStringVectorMoveTag(std.jr** vectors)
	{
		return default(std._Swap_move_tag);
	}

	/// <summary>
	/// Forwards to egz with the allocator; the tags are not passed on.
	/// </summary>
	internal static unsafe CAttribute** UninitializedMoveAttributesUndefined(CAttribute** _First, CAttribute** _Last, CAttribute** _Dest, std.ki* _Al, std._Undefined_move_tag moveTag, std._Range_checked_iterator_tag rangeTag)
	{
		return egz(_First, _Last, _Dest, _Al);
	}

	/// <summary>
	/// Same arithmetic as CopyPartsBackward: a 20-byte source range gives num 5 and a result 20
	/// bytes below _Dest.
	/// </summary>
	internal static unsafe CAttribute** CopyAttributesBackward(CAttribute** _First, CAttribute** _Last, CAttribute** _Dest, std.random_access_iterator_tag iteratorTag, std._Scalar_ptr_iterator_tag pointerTag, std._Range_checked_iterator_tag rangeTag)
	{
		int num = (int)((nint)_Last - (nint)_First) >> 2;
		CAttribute** result = (CAttribute**)((nint)_Dest - num * 4);
		if (num > 0)
		{
			memmove_s(result, (uint)(num * 4), _First, (uint)(num * 4));
		}
		return result;
	}

	/// <summary>
	/// Walks both ranges from their ends toward the front, swapping each source element into its
	/// destination slot. It returns the start of the destination block. Working back to front keeps
	/// overlapping ranges correct when the destination lies above the source. Each source slot ends
	/// up with the destination's former contents.
	/// </summary>
	internal static unsafe std.jr* MoveStringVectorsBackward(std.jr* _First, std.jr* _Last, std.jr* _Dest, std.forward_iterator_tag iteratorTag, std._Swap_move_tag moveTag, std._Range_checked_iterator_tag rangeTag)
	{
		while ((nint)_First != (nint)_Last)
		{
			_Last = (std.jr*)((nint)_Last - 24);
			_Dest = (std.jr*)((nint)_Dest - 24);
			SwapStringVectors(_Dest, _Last);
		}
		return _Dest;
	}

	internal static unsafe std.random_access_iterator_tag* GetAttributeIteratorCategory(std.random_access_iterator_tag* tag, CAttribute*** attributes)
	{
		return tag;
	}

	/// <summary>
	/// Forwards to SwapStringVectorContents, which hands the pair to fdx.
	/// </summary>
	internal static unsafe void SwapStringVectors(std.jr* _Left, std.jr* _Right)
	{
		SwapStringVectorContents(_Left, _Right);
	}

	/// <summary>
	/// Same counting loop as FillPartsN, for attribute slots.
	/// </summary>
	internal static unsafe void FillAttributesN(CAttribute** _First, uint _Count, CAttribute** _Val, std._Range_checked_iterator_tag rangeTag)
	{
		while (_Count > 0)
		{
			_Count--;
			*(int*)_First = *(int*)_Val;
			_First = (CAttribute**)((nint)_First + 4);
		}
	}

	internal static unsafe void SwapStringVectorContents(std.jr* _Left, std.jr* _Right)
	{
		fdx(_Left, _Right);
	}

	/// <summary>
	/// Returns true regardless of the two arguments.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreAllocatorsEqual(std.kq* left, std.kq* right)
	{
		return true;
	}

	/// <summary>
	/// Exchanges the two string pointers unless both slots are the same.
	/// </summary>
	internal static unsafe void SwapStringPointers(std.il** _Left, std.il** _Right)
	{
		if (_Left != _Right)
		{
			std.il* ptr = *_Left;
			*_Left = *_Right;
			*_Right = ptr;
		}
	}

	/// <summary>
	/// Runs dva and then frees on bit 0 of flags, returning self as the other delete helpers do.
	/// </summary>
	internal static unsafe void* DeleteAttribute(CAttribute* self, uint flags)
	{
		dva(self);
		if ((flags & 1) != 0)
		{
			delete(self);
		}
		return self;
	}

	/// <summary>
	/// The id at offset 288 is also what ExecuteDocumentAction passes to ezh.
	/// </summary>
	internal static unsafe int GetDocumentId(CProFileDocument* self)
	{
		return *(int*)((nint)self + 288);
	}

	/// <summary>
	/// Reads the int at 284 reinterpreted as unsigned.
	/// </summary>
	internal static unsafe uint GetDocumentStatus(CProFileDocument* self)
	{
		return (uint)(*(int*)((nint)self + 284));
	}

	/// <summary>
	/// These string getters return addresses of strings embedded in the document, not copies, so
	/// writes through them change the document.
	/// </summary>
	internal static unsafe std.il* GetDocumentStringAt488(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 488);
	}

	/// <summary>
	/// Offset 516 is also returned by GetDocumentAliasAt516.
	/// </summary>
	internal static unsafe std.il* GetDocumentStringAt516(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 516);
	}

	internal static unsafe std.il* GetDocumentStringAt600(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 600);
	}

	internal static unsafe std.il* GetDocumentStringAt656(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 656);
	}

	/// <summary>
	/// Offset 628 is also returned by GetDocumentAliasAt628.
	/// </summary>
	internal static unsafe std.il* GetDocumentStringAt628(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 628);
	}

	internal static unsafe std.il* GetDocumentStringAt572(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 572);
	}

	internal static unsafe std.il* GetDocumentStringAt460(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 460);
	}

	internal static unsafe std.il* GetWorkingDirectory(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 200);
	}

	/// <summary>
	/// fmz writes into the embedded string at 200, the same one GetWorkingDirectory returns.
	/// </summary>
	internal static unsafe void SetWorkingDirectory(CProFileDocument* self, std.il* sWorkingDirectory)
	{
		fmz((std.il*)((nint)self + 200), sWorkingDirectory);
	}

	internal static unsafe std.il* GetDocumentAliasAt516(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 516);
	}

	internal static unsafe std.il* GetDocumentStringAt36(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 36);
	}

	internal static unsafe void SetModifiedInCad(CProFileDocument* self, int iModifiedInCAD)
	{
		*(int*)((nint)self + 144) = iModifiedInCAD;
	}

	/// <summary>
	/// Returns 1 when the CAD counter at 144 is positive. Otherwise it returns 1 if the flag at 140
	/// is nonzero and 0 if not. Examples: 144=2 gives 1; 144=0 with 140=5 gives 1; 144=-1 with
	/// 140=0 gives 0.
	/// </summary>
	internal static unsafe int IsModified(CProFileDocument* self)
	{
		int result;
		if (*(int*)((nint)self + 144) <= 0)
		{
			result = ((*(int*)((nint)self + 140) != 0) ? 1 : 0);
		}
		else
		{
			result = 1;
		}
		return result;
	}

	internal static unsafe int GetDocumentValueAt136(CProFileDocument* self)
	{
		return *(int*)((nint)self + 136);
	}

	/// <summary>
	/// Offsets 256 and 356 each hold a separate OK value with its own getter and setter.
	/// </summary>
	internal static unsafe int GetOkAt256(CProFileDocument* self)
	{
		return *(int*)((nint)self + 256);
	}

	internal static unsafe void SetOkAt256(CProFileDocument* self, int iOK)
	{
		*(int*)((nint)self + 256) = iOK;
	}

	internal static unsafe int GetOkAt356(CProFileDocument* self)
	{
		return *(int*)((nint)self + 356);
	}

	internal static unsafe void SetOkAt356(CProFileDocument* self, int iOK)
	{
		*(int*)((nint)self + 356) = iOK;
	}

	internal static unsafe std.il* GetDocumentStringAt388(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 388);
	}

	/// <summary>
	/// Six ints laid out 4 bytes apart, from 332 to 352.
	/// </summary>
	internal static unsafe int GetDocumentValueAt332(CProFileDocument* self)
	{
		return *(int*)((nint)self + 332);
	}

	internal static unsafe int GetDocumentValueAt336(CProFileDocument* self)
	{
		return *(int*)((nint)self + 336);
	}

	internal static unsafe int GetDocumentValueAt340(CProFileDocument* self)
	{
		return *(int*)((nint)self + 340);
	}

	internal static unsafe int GetDocumentValueAt344(CProFileDocument* self)
	{
		return *(int*)((nint)self + 344);
	}

	internal static unsafe int GetDocumentValueAt348(CProFileDocument* self)
	{
		return *(int*)((nint)self + 348);
	}

	internal static unsafe int GetDocumentValueAt352(CProFileDocument* self)
	{
		return *(int*)((nint)self + 352);
	}

	internal static unsafe std.il* GetDocumentStringAt716(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 716);
	}

	internal static unsafe int GetDocumentValueAt712(CProFileDocument* self)
	{
		return *(int*)((nint)self + 712);
	}

	/// <summary>
	/// Phantom state is the int at 372; the ignore-in-BOM state sits next to it at 376.
	/// </summary>
	internal static unsafe int IsPhantom(CProFileDocument* self)
	{
		return *(int*)((nint)self + 372);
	}

	internal static unsafe void SetPhantom(CProFileDocument* self, int iIsPhantom)
	{
		*(int*)((nint)self + 372) = iIsPhantom;
	}

	internal static unsafe int IsIgnoredInBom(CProFileDocument* self)
	{
		return *(int*)((nint)self + 376);
	}

	internal static unsafe void SetIgnoreInBom(CProFileDocument* self, int iIgnoreInBOM)
	{
		*(int*)((nint)self + 376) = iIgnoreInBOM;
	}

	/// <summary>
	/// ffu receives the status code first, and then the flag at 160 is set. Codes 14 and 17 set
	/// 160, while 13 and 18 set 164. None of these setters clears either flag.
	/// </summary>
	internal static unsafe void SetStatus14(CProFileDocument* self)
	{
		ffu(self, 14);
		*(int*)((nint)self + 160) = 1;
	}

	internal static unsafe void SetStatus13(CProFileDocument* self)
	{
		ffu(self, 13);
		*(int*)((nint)self + 164) = 1;
	}

	internal static unsafe void SetStatus17(CProFileDocument* self)
	{
		ffu(self, 17);
		*(int*)((nint)self + 160) = 1;
	}

	internal static unsafe void SetStatus18(CProFileDocument* self)
	{
		ffu(self, 18);
		*(int*)((nint)self + 164) = 1;
	}

	internal static unsafe int GetStatusFlagAt164(CProFileDocument* self)
	{
		return *(int*)((nint)self + 164);
	}

	internal static unsafe int GetStatusFlagAt160(CProFileDocument* self)
	{
		return *(int*)((nint)self + 160);
	}

	internal static unsafe int GetStatusFlagAt168(CProFileDocument* self)
	{
		return *(int*)((nint)self + 168);
	}

	internal static unsafe std.il* GetDocumentAliasAt628(CProFileDocument* self)
	{
		return (std.il*)((nint)self + 628);
	}

	/// <summary>
	/// Three OK values at 448, 452 and 456, each read and written directly.
	/// </summary>
	internal static unsafe int GetOkAt448(CProFileDocument* self)
	{
		return *(int*)((nint)self + 448);
	}

	internal static unsafe int GetOkAt452(CProFileDocument* self)
	{
		return *(int*)((nint)self + 452);
	}

	internal static unsafe int GetOkAt456(CProFileDocument* self)
	{
		return *(int*)((nint)self + 456);
	}

	internal static unsafe void SetOkAt448(CProFileDocument* self, int iOK)
	{
		*(int*)((nint)self + 448) = iOK;
	}

	internal static unsafe void SetOkAt452(CProFileDocument* self, int iOK)
	{
		*(int*)((nint)self + 452) = iOK;
	}

	internal static unsafe void SetOkAt456(CProFileDocument* self, int iOK)
	{
		*(int*)((nint)self + 456) = iOK;
	}

	internal static unsafe int GetDocumentValueAt120(CProFileDocument* self)
	{
		return *(int*)((nint)self + 120);
	}

	/// <summary>
	/// Only ever writes 1; nothing here resets offset 116.
	/// </summary>
	internal static unsafe void SetFlagAt116(CProFileDocument* self)
	{
		*(int*)((nint)self + 116) = 1;
	}

	internal static unsafe int GetFlagAt116(CProFileDocument* self)
	{
		return *(int*)((nint)self + 116);
	}

	/// <summary>
	/// Overwrites unconditionally, unlike RaiseMaxLevel.
	/// </summary>
	internal static unsafe void SetMaxLevel(CProFileDocument* self, int iMaxLevel)
	{
		*(int*)((nint)self + 112) = iMaxLevel;
	}

	internal static unsafe int GetMaxLevel(CProFileDocument* self)
	{
		return *(int*)((nint)self + 112);
	}

	/// <summary>
	/// Only increases the stored level: with 3 stored, 5 raises it to 5 and 2 leaves it at 3.
	/// </summary>
	internal static unsafe void RaiseMaxLevel(CProFileDocument* self, int iMaxLevel)
	{
		if (iMaxLevel > *(int*)((nint)self + 112))
		{
			*(int*)((nint)self + 112) = iMaxLevel;
		}
	}

	/// <summary>
	/// Passes crm, the document id at 288 and both arguments to ezh, and returns ezh's result
	/// unchanged.
	/// </summary>
	internal static unsafe int ExecuteDocumentAction(CProFileDocument* self, int iFlag, int iInteractive)
	{
		return ezh(crm, *(int*)((nint)self + 288), iFlag, iInteractive);
	}

	internal static unsafe int GetDocumentValueAt104(CProFileDocument* self)
	{
		return *(int*)((nint)self + 104);
	}

	internal static unsafe int GetDocumentValueAt100(CProFileDocument* self)
	{
		return *(int*)((nint)self + 100);
	}

	internal static unsafe int GetModifiedAfterOpen(CProFileDocument* self)
	{
		return *(int*)((nint)self + 148);
	}

	internal static unsafe void SetModifiedAfterOpen(CProFileDocument* self, int iModifiedAfterOpen)
	{
		*(int*)((nint)self + 148) = iModifiedAfterOpen;
	}

	/// <summary>
	/// The same field IsModified tests first.
	/// </summary>
	internal static unsafe int GetModifiedInCad(CProFileDocument* self)
	{
		return *(int*)((nint)self + 144);
	}

	internal static unsafe int GetModifiedFlag(CProFileDocument* self)
	{
		return *(int*)((nint)self + 140);
	}

	internal static unsafe void SetCustomPart(CProFileDocument* self, int iCustomiPart)
	{
		*(int*)((nint)self + 64) = iCustomiPart;
	}

	internal static unsafe int GetCustomPart(CProFileDocument* self)
	{
		return *(int*)((nint)self + 64);
	}

	internal static unsafe int GetDocumentValueAt380(CProFileDocument* self)
	{
		return *(int*)((nint)self + 380);
	}

	/// <summary>
	/// The exception code is the int at offset 36 of CProfileException.
	/// </summary>
	internal static unsafe int GetExceptionCode(CProfileException* self)
	{
		return *(int*)((nint)self + 36);
	}

	/// <summary>
	/// The import's start is treated as a string vector and passed to dvw with _Right's. Then the
	/// document-list pointer at 24 is copied by value, so both imports refer to the same
	/// CDocumentList.
	/// </summary>
	internal static unsafe CProfileImport* AssignImport(CProfileImport* self, CProfileImport* _Right)
	{
		dvw((std.jr*)self, (std.jr*)_Right);
		*(int*)((nint)self + 24) = *(int*)((nint)_Right + 24);
		return self;
	}

	/// <summary>
	/// Only the vector part is passed to dvv; the pointer at 24 is left as is.
	/// </summary>
	internal static unsafe void DestroyImport(CProfileImport* self)
	{
		dvv((std.jr*)self);
	}

	internal static unsafe CDocumentList* GetImportDocumentList(CProfileImport* self)
	{
		return *(CDocumentList**)((nint)self + 24);
	}

	/// <summary>
	/// Resets the shared cursor at offset 8 to 0, then returns the element fjl yields from the
	/// vector at offset 12.
	/// </summary>
	internal static unsafe strSMLData* GetFirstSmlData(CSML* self)
	{
		*(int*)((nint)self + 8) = 0;
		return *(strSMLData**)fjl((std.jq*)((nint)self + 12));
	}

	/// <summary>
	/// Sets the cursor to count-1, which is -1 for an empty vector, and returns what fjm yields.
	/// </summary>
	internal static unsafe strSMLData* GetLastSmlData(CSML* self)
	{
		*(int*)((nint)self + 8) = (int)dyk((std.jq*)((nint)self + 12)) - 1;
		return *(strSMLData**)fjm((std.jq*)((nint)self + 12));
	}

	/// <summary>
	/// Pre-increments the cursor and returns null once it reaches count or the vector is empty.
	/// Example: count 3 after GetFirstSmlData returns elements 1 and 2, then null. After
	/// GetLastSmlData the first call returns null. Each null call still advances the cursor.
	/// </summary>
	internal static unsafe strSMLData* GetNextSmlData(CSML* self)
	{
		*(int*)((nint)self + 8) = *(int*)((nint)self + 8) + 1;
		return (dyk((std.jq*)((nint)self + 12)) <= 0 || *(int*)((nint)self + 8) >= (int)dyk((std.jq*)((nint)self + 12))) ? null : *GetSmlDataAt((std.jq*)((nint)self + 12), (uint)(*(int*)((nint)self + 8)));
	}

	internal static unsafe int GetSmlDataCount(CSML* self)
	{
		return (int)dyk((std.jq*)((nint)self + 12));
	}

	/// <summary>
	/// An index at or beyond the size from dyk calls _invalid_parameter_noinfo. The slot address is
	/// the begin pointer at offset 12 of the vector plus _Pos*4.
	/// </summary>
	internal static unsafe strSMLData** GetSmlDataAt(std.jq* self, uint _Pos)
	{
		if (_Pos >= dyk(self))
		{
			_invalid_parameter_noinfo();
		}
		return (strSMLData**)(*(int*)((nint)self + 12) + _Pos * 4);
	}

	internal static unsafe std.lx* InitSmlIterator(std.lx* self)
	{
		InitSmlConstIterator((std.ic*)self);
		return self;
	}

	internal static unsafe strSMLData** DerefSmlIterator(std.lx* self)
	{
		return DerefSmlConstIterator((std.ic*)self);
	}

	/// <summary>
	/// Fills through fkb with the allocator at offset 8 and returns _Ptr + _Count*4.
	/// </summary>
	internal static unsafe strSMLData** UninitializedFillSmlDataInVector(std.jq* self, strSMLData** _Ptr, uint _Count, strSMLData** _Val)
	{
		fkb(_Ptr, _Count, _Val, (std.km*)((nint)self + 8));
		return (strSMLData**)((nint)_Ptr + (_Count << 2));
	}

	internal static unsafe std.km* CopySmlAllocator(std.km* allocator)
	{
		return allocator;
	}

	/// <summary>
	/// Increment and advance delegate to fjy and fjz and return self.
	/// </summary>
	internal static unsafe std.lx* IncrementSmlIterator(std.lx* self)
	{
		fjy((std.ic*)self);
		return self;
	}

	internal static unsafe std.lx* AdvanceSmlIterator(std.lx* self, int _Off)
	{
		fjz((std.ic*)self, _Off);
		return self;
	}

	/// <summary>
	/// ece runs, then the element address is cleared.
	/// </summary>
	internal static unsafe std.ic* InitSmlConstIterator(std.ic* self)
	{
		ece((std.mf*)self);
		*(int*)((nint)self + 4) = 0;
		return self;
	}

	/// <summary>
	/// Same end check as the other dereferences, for SML data slots.
	/// </summary>
	internal static unsafe strSMLData** DerefSmlConstIterator(std.ic* self)
	{
		if (!dsw((std._Iterator_base_aux*)self))
		{
			_invalid_parameter_noinfo();
		}
		if ((uint)(*(int*)((nint)self + 4)) >= (uint)(*(int*)((nint)ekh((std._Iterator_base_aux*)self) + 16)))
		{
			_invalid_parameter_noinfo();
		}
		return *(strSMLData***)((nint)self + 4);
	}

	/// <summary>
	/// Retreats by advancing with the negated offset, so it obeys AdvanceSmlIterator's behavior.
	/// </summary>
	internal static unsafe std.lx* RetreatSmlIterator(std.lx* self, int _Off)
	{
		return AdvanceSmlIterator(self, -_Off);
	}
}
