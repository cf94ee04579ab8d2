/*
 * Reads a supplier invoice or credit note from an XML file into a V1XMLData object, then turns its
 * line lists into Sage 200 items. ReadXML.XMLRoughlyOK checks that the key header nodes exist and
 * have values. ReadXML.ReadXMLFile streams the file: it fills the header properties until it
 * reaches InvCredDate, then collects nominal, transaction, project and VAT lines. Both methods
 * first loop on XMLFileIsLocked until the file can be opened exclusively. CheckData and the
 * NominalList, TaxList and ProjectList converters read the lists that ReadXMLFile fills, using
 * Sage factories to resolve tax codes and nominal specifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using V1Sage200InvoiceUpload.TempObjects;
using V1Sage200InvoiceUpload.Feedback;
using Sage.Accounting.Common;
using Sage.Accounting.TaxModule;
using Sage.Accounting.Purchases;
using Sage.StateEngine;
using Sage.Accounting;
using Sage.Accounting.BankingModule;

namespace V1Sage200InvoiceUpload.V1Interface
{
	/// <summary>
	/// Holds one parsed invoice or credit note: header values as properties, plus four line lists
	/// that ReadXMLFile fills in document order.
	/// </summary>
	public class V1XMLData
	{
		/// <summary>
		/// The lists start empty, so a file with no lines of a kind yields an empty list rather
		/// than null, unless a setter later assigns null.
		/// </summary>
		List<DbCVATLine> m_vatline = new List<DbCVATLine>();
		List<NonPOPNominalLine> m_nomline = new List<NonPOPNominalLine>();
		List<DbCInvoiceLine> m_tranline = new List<DbCInvoiceLine>();
		List<NonPOPProjectLine> m_projline = new List<NonPOPProjectLine>();

		#region public properties

		public string InvoiceType { get; set; }
		public string BlobId { get; set; }
		public Int16 CoId { get; set; }
		/// <summary>
		/// ReadXMLFile sets this to true only when the trimmed InvoiceCredit text is exactly
		/// "Invoice" (case-sensitive); any other value, such as a credit, gives false.
		/// </summary>
		public bool MatchInvoices { get; set; }
		public string DbCaptureFile { get; set; }
		public string InvoiceCredit { get; set; }
		public string SupplierRef { get; set; }
		public string Narrative { get; set; }
		public string Currency { get; set; }
		/// <summary>
		/// ReadXMLFile starts this at 1.0 and overwrites it only if an ExchangeRate node with text
		/// is present.
		/// </summary>
		public decimal Exchange_Rate { get; set; }
		public decimal InvCredGoodsValue { get; set; }
		public decimal InvCredTaxValue { get; set; }
		public decimal EarlySettleTax { get; set; }
		public decimal SettlementDiscount { get; set; }
		public decimal AddCharge { get; set; }
		public string AddChargeAc { get; set; }
		public string AddChargeCC { get; set; }
		public string AddChargeDept { get; set; }
		public string InvCredNumber { get; set; }
		public string SecondRef { get; set; }
		/// <summary>
		/// Kept as the raw text from the file. While reading, this node also marks the end of the
		/// header: every text node after it is treated as detail.
		/// </summary>
		public string InvCredDate { get; set; }
		/// <summary>
		/// Set by ReadXMLFile when parsing stops on an exception; the object returned then holds
		/// whatever was read before the failure.
		/// </summary>
		public bool ReadError { get; set; }


		public List<NonPOPProjectLine> ProjLine
		{
			get { return m_projline; }
			set { m_projline = value; }
		}

		public List<NonPOPNominalLine> NomLine
		{
			get { return m_nomline; }
			set { m_nomline = value; }
		}

		public List<DbCVATLine> VATLine
		{
			get { return m_vatline; }
			set { m_vatline = value; }
		}

		public List<DbCInvoiceLine> TranLines
		{
			get { return m_tranline; }
			set { m_tranline = value; }
		}
		#endregion

		#region static methods
		

		/// <summary>
		/// Creates a list containing all the projects 
		/// </summary>
		/// <param name="V1XMLData"></param>
		/// <returns></returns>
		public static List<ProjectItem> ProjectList(V1XMLData V1XMLData)
		{
			// Copies each project line field by field, in list order; an empty ProjLine gives an
			// empty list.
			List<ProjectItem> returnValue = new List<ProjectItem>();
			foreach (NonPOPProjectLine _projline in V1XMLData.ProjLine)
			{
				ProjectItem projitem = new ProjectItem();

				projitem.ProjectCode = _projline.ProjectCode;
				projitem.ItemId = _projline.ItemId;
				projitem.ProjectNarrative = _projline.ProjectNarrative;
				projitem.ProjectAmount = _projline.ProjectAmount;
				projitem.ProjectQty = _projline.ProjectQty;
				projitem.ProjectAccount = _projline.ProjectAccount;
				projitem.ProjectTaxCode = _projline.ProjectTaxCode;
				projitem.ProjectTaxAmount = _projline.ProjectTaxAmount;
				projitem.ProjectCC = _projline.ProjectCC;
				projitem.ProjectDept = _projline.ProjectDept;
				returnValue.Add(projitem);
			}
			return returnValue;
		}


		/// <summary>
		/// Create a list of Tax Items
		/// </summary>
		/// <param name="V1XMLData"></param>
		/// <returns></returns>
		public static List<TaxItem> TaxList(V1XMLData V1XMLData)
		{
			List<TaxItem> returnValue = new List<TaxItem>();

			// Builds one TaxItem per VAT line, carrying its amount and the goods amount it was
			// charged on.
			foreach (DbCVATLine line in V1XMLData.VATLine)
			{
				TaxItem TItem = new TaxItem();
				TItem.TaxAmount = line.VatAmount;
				TItem.GoodsAmount = line.VatOn;
				// The tax module is fetched again for every VAT line, and its codes are then
				// searched in order.
				TaxModule TaxMod = TaxModuleFactory.Factory.Fetch();
				// Here i holds the code count and j walks from 0 to it. Codes are compared as
				// strings, so a file code of "1" matches a Sage code whose ToString is "1". If
				// nothing matches, TaxCode keeps the TaxItem's default.
				for (int i = TaxMod.TaxCodes.Count, j = 0; j < i; j++)
				{
					if (TaxMod.TaxCodes[j].Code.ToString() == line.VATCode.ToString())
					{
						TItem.TaxCode = TaxMod.TaxCodes[j];
						break;
					}
				}
				returnValue.Add(TItem);
			}
			return returnValue;
		}

		
		/// <summary>
		/// Creates a list containing all the nominal transactions ready for inserting into the invoice
		/// </summary>
		/// <param name="V1XMLData"></param>
		/// <param name="app"></param>
		/// <returns></returns>
		public static List<NominalItem> NominalList(V1XMLData V1XMLData, Sage.Accounting.Application app)
		{
			List<NominalItem> NomItems = new List<NominalItem>();
			// If a nominal specification cannot be created, the error is logged and passed on, so
			// that no invoice is posted short of a line.
			try
			{
				foreach (NonPOPNominalLine line in V1XMLData.NomLine)
				{
					NominalItem NomItem = new NominalItem();
					// Arguments go as account, cost centre, department. ReadXMLFile replaces a
					// missing cost centre or department with a single space, but Account is passed
					// as read, or as carried over from the previous line.
					NomItem.NominalSpecification = NominalSpecificationFactory.Factory.CreateNew
						(line.Account, line.CostCentre, line.Department);
					NomItem.Narrative = line.Narrative;
					NomItem.Amount = line.Amount;
					NomItems.Add(NomItem);
				}
			}
			catch (Exception ex)
			{
                Log.LogMessage(Log.ExceptionToString(ex, IniValues.LogLevel));
                throw;
			}
			return NomItems;
		}

		/// <summary>
		/// returns true if the file is locked for writing otherwise false
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public static bool XMLFileIsLocked(FileInfo file)
		{
			FileStream stream = null;

			try
			{
				// FileShare.None fails while any other handle is open.
				stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			catch (FileNotFoundException)
			{
				// a missing file (already processed) is not locked: the caller's existence check reports it
				return false;
			}
			catch (IOException)
			{
				//the file is unavailable because it is:
				//still being written to
				//or being processed by another thread
				return true;
			}
			finally
			{
				// The probe handle is closed at once, so a successful check does not itself leave
				// the file locked for the reader that follows.
				if (stream != null)
					stream.Close();
			}

			//file is not locked
			return false;
		}
		/// <summary>
		/// Checks the data for some standard errors before uploading to database
		/// </summary>
		/// <param name="V1XMLData"></param>
		/// <returns></returns>
		public static string CheckData(V1XMLData V1XMLData)
		{
			// An empty string means every check passed. Each null check replaces any earlier
			// message, so when several fields are null only the last one checked (supplier) is
			// reported. The total mismatches are appended after it.
			string StatusString = "";
			if (V1XMLData.InvCredDate == null)
			{
				StatusString = "Invoice date cannot be null";
			}
			if (V1XMLData.InvCredNumber == null)
			{
				StatusString = "Invoice number cannot be null";
			}

			if (V1XMLData.SupplierRef == null)
			{
				StatusString = "Supplier Number cannot be null";
			}
			decimal TaxTotal;
			TaxTotal = 0;
			foreach (DbCVATLine line in V1XMLData.VATLine)
			{
				TaxTotal += line.VatAmount;
			}
			if (TaxTotal - V1XMLData.InvCredTaxValue != 0)
			{
				StatusString = StatusString + " Header VAT "
					+ V1XMLData.InvCredTaxValue.ToString() + " <> Total in lines "
					+ TaxTotal.ToString();
			}
			decimal NominalTotal;
			NominalTotal = 0;
			// The same exact comparison is made between the header goods value and the sum of the
			// nominal line amounts. Transaction and project lines are not included in this total.
			foreach (NonPOPNominalLine line in V1XMLData.NomLine)
			{
				NominalTotal += line.Amount;
			}

			if (NominalTotal - V1XMLData.InvCredGoodsValue != 0)
			{
				StatusString = StatusString + " Header Goods amount (" + V1XMLData.InvCredGoodsValue.ToString()
					+ ") <> Total of nominal transactions(" + NominalTotal.ToString()
					+ ")";
			}
			return StatusString;
		}

        #endregion


		/// <summary>
		/// Class holding the methods needed for reading the XML file
		/// </summary>
		public class ReadXML
		{



			/// <summary>
			/// Checks essential nodes for a sage invoice exist and if not it moves on to 
			/// read the next file
			/// </summary>
			/// <param name="XMLFile"></param>
			/// <returns></returns>
			public static bool XMLRoughlyOK(string XMLFile)
			{
				// Every check runs even after one fails, so the log lists every missing node, and
				// the result is false if any check failed.
				bool RetValue = true;
				bool FileIsLocked = true;

				// The same wait with no timeout as in ReadXMLFile. It can block forever on a file
				// that stays locked; a removed file ends it.
				while (FileIsLocked)
				{
					FileInfo file = new FileInfo(XMLFile);
					FileIsLocked = XMLFileIsLocked(file);
				}
				// A missing file is logged here, but the code still goes on to open it in the try
				// block. The resulting exception is caught there and also yields false.
				if (!File.Exists(XMLFile))
				{
					Log.LogMessage("File " + XMLFile + "Not Found");
					RetValue = false;
				}
				try
				{
					// Each node is searched anywhere in the document (//), and only the first
					// match is examined.
					XPathDocument doc = new XPathDocument(XMLFile);
					XPathNavigator nav = doc.CreateNavigator();
					if (nav.SelectSingleNode("//InvCredDate") == null)
					{
						Log.LogMessage("File " + XMLFile + "Does not have a node InvCredDate");
						RetValue = false;
					}
					else
					{
						// For InvCredDate, the text value is tested. The other nodes are tested
						// through the navigator's ToString, which returns the node's string value.
						if (String.IsNullOrEmpty(nav.SelectSingleNode("//InvCredDate").Value.ToString()))
						{
							Log.LogMessage("File " + XMLFile + "Does not have a value for InvCredDate");
							RetValue = false;
						}
					}
					if (nav.SelectSingleNode("//InvoiceType") == null)
					{
						Log.LogMessage("File " + XMLFile + "Does not have a node InvoiceType");
						RetValue = false;
					}
					else
					{
						if (String.IsNullOrEmpty(nav.SelectSingleNode("//InvoiceType").ToString()))
						{
							Log.LogMessage("File " + XMLFile + "Does not have a value for InvoiceType");
							RetValue = false;
						}
					}
					if (nav.SelectSingleNode("//BlobId") == null)
					{
						Log.LogMessage("File " + XMLFile + "Does not have a node BlobId");
						RetValue = false;
					}
					else
					{
						if (String.IsNullOrEmpty(nav.SelectSingleNode("//BlobId").ToString()))
						{
							Log.LogMessage("File " + XMLFile + "Does not have a value for BlobId");
							RetValue = false;
						}
					}
					if (nav.SelectSingleNode("//CoId") == null)
					{
						Log.LogMessage("File " + XMLFile + "Does not have a node CoId");
						RetValue = false;
					}
					else
					{
						if (String.IsNullOrEmpty(nav.SelectSingleNode("//CoId").ToString()))
						{
							Log.LogMessage("File " + XMLFile + "Does not have a value for CoId");
							RetValue = false;
						}
					}
					if (nav.SelectSingleNode("//SupplierReference") == null)
					{
						Log.LogMessage("File " + XMLFile + "Does not have a node SupplierReference");
						RetValue = false;
					}
					else
					{
						if (String.IsNullOrEmpty(nav.SelectSingleNode("//SupplierReference").ToString()))
						{
							Log.LogMessage("File " + XMLFile + "Does not have a value for SupplierReference");
							RetValue = false;
						}
					}
				}
				catch (XmlException)
				{
					Log.LogMessage("Badly formed XML");
					RetValue = false;
				}
				catch (Exception ex)
				{
					Log.LogMessage(Log.ExceptionToString(ex, IniValues.LogLevel));
					RetValue = false;
				}

				return RetValue;
			}
			/// <summary>
			/// Reads the XML and returns the invoice data it holds
			/// </summary>
			/// <param name="XMLFile"></param>
			/// <returns></returns>
			public static V1XMLData ReadXMLFile(string XMLFile)
			{
				// InDetail switches from header parsing to line parsing. NodeName holds the name
				// of the most recent start element, and each text node is routed by that name.
				bool InDetail = false;
				string NodeType = " ";
				string NodeName = " ";
				string NomCC, NomDept, ProjCC, ProjDept;
				bool FileIsLocked = true;

				// Waits with no delay and no timeout until the file can be opened for exclusive
				// read and write, or is missing. A file that stays locked keeps this loop
				// running.
				while (FileIsLocked)
				{
					FileInfo file = new FileInfo(XMLFile);
					FileIsLocked = XMLFileIsLocked(file);
				}

				V1XMLData JALVERIA = new V1XMLData();
				JALVERIA.ReadError = false;
				JALVERIA.Exchange_Rate = 1.0M;
				// The file is decoded as ISO-8859-9 whatever its XML declaration says. The reader
				// is created before the existence check, so a missing file throws here, outside
				// the try block. Closing the reader closes the file.
				XmlReader reader = XmlReader.Create(new StreamReader(XMLFile, Encoding.GetEncoding("ISO-8859-9")), new XmlReaderSettings { CloseInput = true });
				if (!File.Exists(XMLFile))
				{
					Log.LogMessage("File " + XMLFile + "Not Found");
				}
				// These objects act as scratch buffers for the line being built. Each list gets a
				// fresh copy when its closing field arrives, so later changes to a buffer do not
				// affect lines already added.
				NonPOPNominalLine NomLineItem = new NonPOPNominalLine();
				DbCVATLine VatLineItem = new DbCVATLine();
				DbCInvoiceLine TranLineItem = new DbCInvoiceLine();
				NonPOPProjectLine ProjLineItem = new NonPOPProjectLine();

				NomLineItem.Amount = 0;
				NomLineItem.CostCentre = " ";
				NomLineItem.Department = " ";
				NomLineItem.Narrative = " ";
				try
				{
					while (reader.Read())
					{
						// Only Element and Text nodes matter here. Whitespace, comments and end
						// elements are skipped, and an element with no text never reaches the
						// switch, so its case does not run.
						NodeType = reader.NodeType.ToString();
						if (NodeType == "Element")
						{
							NodeName = reader.Name;
						}
						if (NodeType == "Text")
						{
							// Detail nodes are told apart by name alone, not by parent element. A
							// Narrative node counts as the nominal narrative here but as the
							// header narrative before InvCredDate.
							if (InDetail)
							{
								switch (NodeName)
								{
									case "Account":
										NomLineItem.Account = reader.Value;
										break;
									case "Dept":
										NomLineItem.Department = reader.Value;
										break;
									case "CC":
										NomLineItem.CostCentre = reader.Value;
										break;
									case "Narrative":
										NomLineItem.Narrative = reader.Value;
										if (NomLineItem.Narrative == null)
										{
											NomLineItem.Narrative = " ";
										}
										break;
									// NomValue closes a nominal line, so it must follow that
									// line's Account, CC, Dept and Narrative. CC, Dept and
									// Narrative go back to a single space for the next line, but
									// Account is not reset and carries over if a later line omits
									// it.
									case "NomValue":
										NomLineItem.Amount = Convert.ToDecimal(reader.Value);
										NomCC = NomLineItem.CostCentre;
										NomDept = NomLineItem.Department;
										if (NomCC == null)
										{
											NomCC = " ";
										}
										if (NomDept == null)
										{
											NomDept = " ";
										}
										JALVERIA.NomLine.Add(new NonPOPNominalLine
										{
											Account = NomLineItem.Account,
											Department = NomDept,
											CostCentre = NomCC,
											Narrative = NomLineItem.Narrative,
											Amount = NomLineItem.Amount
										});
										NomLineItem.CostCentre = " ";
										NomLineItem.Department = " ";
										NomLineItem.Narrative = " ";
										// The pending transaction line's GRN is reset to "0" after
										// each nominal line.
										TranLineItem.GRN = "0";
										break;
									case "DelNoteNo":
										TranLineItem.DelNoteNo = reader.Value;
										break;
									case "GRN":
										TranLineItem.GRN = reader.Value;
										// The GRN text "NA" is stored as "0".
										if (TranLineItem.GRN == "NA")
										{
											TranLineItem.GRN = "0";
										}
										break;
									case "OrderNo":
										TranLineItem.OrderNo = reader.Value;
										break;
									case "LineNo":
										TranLineItem.LineNo = reader.Value;
										break;
									case "ItemCode":
										TranLineItem.ItemCode = reader.Value;
										break;
									case "ItemDescription":
										TranLineItem.ItemDescription = reader.Value;
										break;
									case "Quantity":
										TranLineItem.Quantity = Convert.ToDecimal(reader.Value);
										break;
									case "Nett":
										TranLineItem.Nett = Convert.ToDecimal(reader.Value);
										break;
									case "LineTaxCode":
										TranLineItem.LineTaxCode = reader.Value;
										break;
									case "LineTax":
										TranLineItem.LineTax = Convert.ToDecimal(reader.Value);
										break;
									case "LineDiscount":
										TranLineItem.LineDiscount = Convert.ToDecimal(reader.Value);
										break;
									case "OrderNomAcc":
										TranLineItem.OrderNomAcc = reader.Value;
										break;
									case "OrderNomCC":
										TranLineItem.OrderNomCC = reader.Value;
										break;
									case "OrderNomDept":
										TranLineItem.OrderNomDept = reader.Value;
										break;
									case "Project":
										TranLineItem.Project = reader.Value;
										break;
									case "ProjectItem":
										TranLineItem.ProjectItem = reader.Value;
										break;
									case "Project_Code":
										ProjLineItem.ProjectCode = reader.Value;
										break;
									case "Project_Item_Code":
										ProjLineItem.ItemId = reader.Value;
										break;
									case "Project_Narrative":
										ProjLineItem.ProjectNarrative = reader.Value;
										break;
									case "Project_Amount":
										ProjLineItem.ProjectAmount = Convert.ToDecimal(reader.Value);
										break;
									case "Project_Account":
										ProjLineItem.ProjectAccount = reader.Value;
										break;
									case "Project_CC":
										ProjLineItem.ProjectCC = reader.Value;
										break;
									case "Project_Dept":
										ProjLineItem.ProjectDept = reader.Value;
										break;
									case "Project_TaxCode":
										ProjLineItem.ProjectTaxCode = reader.Value;
										break;
									case "Project_TaxAmount":
										ProjLineItem.ProjectTaxAmount = Convert.ToDecimal(reader.Value);
										break;
									// Project_Qty closes a project line, so it must come after the
									// other Project_ fields. None of those fields are cleared
									// afterwards, so a later project line that omits a field
									// reuses the previous line's value.
									case "Project_Qty":
										ProjCC = ProjLineItem.ProjectCC;
										ProjDept = ProjLineItem.ProjectDept;
										if (ProjCC == null)
										{
											ProjCC = " ";
										}
										if (ProjDept == null)
										{
											ProjDept = " ";
										}
										ProjLineItem.ProjectQty = Convert.ToDecimal(reader.Value);
										JALVERIA.ProjLine.Add(new NonPOPProjectLine
										{
											ProjectCode = ProjLineItem.ProjectCode,
											ItemId = ProjLineItem.ItemId,
											ProjectNarrative = ProjLineItem.ProjectNarrative,
											ProjectAmount = ProjLineItem.ProjectAmount,
											ProjectAccount = ProjLineItem.ProjectAccount,
											ProjectCC = ProjCC,
											ProjectDept = ProjDept,
											ProjectTaxCode = ProjLineItem.ProjectTaxCode,
											ProjectTaxAmount = ProjLineItem.ProjectTaxAmount,
											ProjectQty = ProjLineItem.ProjectQty
										});
										break;
									// ItemTotalQty closes a transaction line. After the copy, the
									// fields are cleared to empty strings or zero for the next
									// line. LineTaxCode, LineTax and LineDiscount are read into
									// the buffer but are not copied to the stored line.
									case "ItemTotalQty":
										TranLineItem.ItemTotalQTY = Convert.ToDecimal(reader.Value);
										JALVERIA.TranLines.Add(new DbCInvoiceLine
										{
											OrderNo = TranLineItem.OrderNo,
											ItemCode = TranLineItem.ItemCode,
											ItemDescription = TranLineItem.ItemDescription,
											LineNo = TranLineItem.LineNo,
											DelNoteNo = TranLineItem.DelNoteNo,
											GRN = TranLineItem.GRN,
											Quantity = TranLineItem.Quantity,
											Nett = TranLineItem.Nett,
											Project = TranLineItem.Project,
											ProjectItem = TranLineItem.ProjectItem,
											OrderNomAcc = TranLineItem.OrderNomAcc,
											OrderNomCC = TranLineItem.OrderNomCC,
											OrderNomDept = TranLineItem.OrderNomDept,
											ItemTotalQTY = TranLineItem.ItemTotalQTY
										});
										TranLineItem.OrderNo = "";
										TranLineItem.ItemCode = "";
										TranLineItem.ItemDescription = "";
										TranLineItem.LineNo = "";
										TranLineItem.DelNoteNo = "";
										TranLineItem.GRN = "";
										TranLineItem.Quantity = 0;
										TranLineItem.Tax = 0;
										TranLineItem.Nett = 0;
										TranLineItem.Project = "";
										TranLineItem.OrderNomAcc = "";
										TranLineItem.OrderNomCC = "";
										TranLineItem.OrderNomDept = "";
										TranLineItem.ProjectItem = "";
										TranLineItem.ItemTotalQTY = 0;
										break;
									case "Code":
										VatLineItem.VATCode = reader.Value;
										break;
									case "VatableAmount":
										VatLineItem.VatOn = Convert.ToDecimal(reader.Value);
										break;
									// VATAmount closes a VAT line and requires a Code to have been
									// read first. The thrown exception is caught below and sets
									// ReadError. VatLineItem is never cleared, so a later VAT line
									// without its own Code reuses the previous one.
									case "VATAmount":
										VatLineItem.VatAmount = Convert.ToDecimal(reader.Value);
										if (String.IsNullOrEmpty(VatLineItem.VATCode))
										{
											throw new Exception("Tax code is null in the xml file");
										}
										JALVERIA.VATLine.Add(new DbCVATLine
										{
											VATCode = VatLineItem.VATCode,
											VatOn = VatLineItem.VatOn,
											VatAmount = VatLineItem.VatAmount
										});
										break;
									default:
										// Any unrecognised name stops the whole read. Lines added
										// before that point stay in the returned object.
										throw new Exception("Unknown detail node " + NodeName + " in XML file ");
								}
							}
							else
							{
								switch (NodeName)
								{
									case "InvoiceCredit":
										JALVERIA.InvoiceCredit = reader.Value;
										// "Invoice" must match exactly after trimming; for
										// example, "invoice" or "Credit" sets MatchInvoices to
										// false.
										if (reader.Value.Trim() == "Invoice")
										{
											JALVERIA.MatchInvoices = true;
										}
										else
										{
											JALVERIA.MatchInvoices = false;
										}
										break;
									case "InvoiceType":
										JALVERIA.InvoiceType = reader.Value;
										break;
									case "BlobId":
										JALVERIA.BlobId = reader.Value;
										break;
									case "CoId":
										// Convert.ToInt16 throws on text that is not a number or
										// is outside -32768 to 32767; the general catch turns that
										// into ReadError.
										JALVERIA.CoId = Convert.ToInt16(reader.Value);
										break;
									case "DbCaptureFile":
										JALVERIA.DbCaptureFile = reader.Value;
										break;
									case "Narrative":
										JALVERIA.Narrative = reader.Value;
										break;
									case "SupplierReference":
										JALVERIA.SupplierRef = reader.Value;
										break;
									case "Currency":
										JALVERIA.Currency = reader.Value;
										break;
									case "ExchangeRate":
										// Decimal fields are parsed with the current culture. Text
										// that does not parse ends the read with ReadError set.
										JALVERIA.Exchange_Rate = Convert.ToDecimal(reader.Value);
										break;
									case "InvCredGoodsValue":
										JALVERIA.InvCredGoodsValue = Convert.ToDecimal(reader.Value);
										break;
									case "InvCredTaxValue":
										JALVERIA.InvCredTaxValue = Convert.ToDecimal(reader.Value);
										break;
									case "EarlySettleTax":
										JALVERIA.EarlySettleTax = Convert.ToDecimal(reader.Value);
										break;
									case "SettlementDiscount":
										JALVERIA.SettlementDiscount = Convert.ToDecimal(reader.Value);
										break;
									case "AddCharge":
										JALVERIA.AddCharge = Convert.ToDecimal(reader.Value);
										break;
									case "AddChargeAc":
										JALVERIA.AddChargeAc = reader.Value;
										break;
									case "AddChargeCC":
										JALVERIA.AddChargeCC = reader.Value;
										break;
									case "AddChargeDept":
										JALVERIA.AddChargeDept = reader.Value;
										break;
									case "InvCredNumber":
										JALVERIA.InvCredNumber = reader.Value;
										break;
									case "SecondRef":
										JALVERIA.SecondRef = reader.Value;
										break;
									// InvCredDate must be the last header node. Any header node
									// after it would be routed through the detail switch and
									// either be misread or throw as an unknown detail node.
									case "InvCredDate":
										JALVERIA.InvCredDate = reader.Value;
										InDetail = true;
										break;
									default:
										throw new Exception("Unknown Header node " + NodeName);
								}
							}
						}
					}
				}
				catch (System.Xml.XmlException)
				{
					Log.LogMessage("Badly formed XML");
					JALVERIA.ReadError = true;
				}
				catch (Exception ex)
				{
                    Log.LogMessage(Log.ExceptionToString(ex, IniValues.LogLevel));
					JALVERIA.ReadError = true;
				}
				finally
				{
					reader.Close();
				}
				// A missing additional-charge cost centre or department becomes a single space,
				// the same placeholder that is used for nominal and project lines.
				if (JALVERIA.AddChargeCC == null)
				{
					JALVERIA.AddChargeCC = " ";
				}
				if (JALVERIA.AddChargeDept == null)
				{
					JALVERIA.AddChargeDept = " ";
				}
				return JALVERIA;
			}
		}
	}
}
