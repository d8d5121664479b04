/*
 * Names numeric response status codes, grouped by range: 10000 is success, 20000 authorization
 * failure, 30000–30007 general errors, 40001 an updated amount, and 50001–50009 validation and
 * record-existence errors.
 */
namespace JalleLia
{
	public enum CTPResponseStatus
	{
		Success = 10000,
		Authorization_Failure = 20000,
		Unspecified_Error = 30000,
		Validation_Error = 30001,
		Invalid_Operation = 30002,
		Item_Not_Found = 30003,
		Malformed_Exception = 30004,
		Invoice_Cannot_Be_Deleted = 30005,
		Invoice_With_Same_Number_Exists = 30006,
		Duplicate_Entry = 30007,
		Amount_Updated = 40001,
		Level_III_Validation_Error = 50001,
		Company_Does_Not_Exist = 50002,
		Invoice_Already_Exists = 50003,
		Invoice_Does_Dot_Exist = 50004,
		Customer_Already_Exists = 50005,
		Customer_Does_Not_Exist = 50006,
		Customer_Cannot_Be_Deleted = 50007,
		Payment_Does_Not_Exist = 50008,
		Vault_Already_Exists = 50009
	}
}
