/*
 * Tests the import form actions for purchase orders, internal transfers, invoices and DCs, each
 * run through TestHost with a request built from a fixed payload. Run seeds the shared Seed plus
 * any extra SQL, then edits the payload at JSON paths, removing or replacing a property. This lets
 * one payload serve both the happy path and each rejection. Successful runs are checked on the
 * form object answered in Result.Obj, while the order DC and cancellation cases also read the
 * tables afterwards. The seed links customer C100 to organization 100, plant B01 to branch 5 and
 * SKU1 to item 11 of lob 7, and most expected ids follow from those links.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALBETRA.Tests
{
    /// <summary>The SAP imports (purchase order, internal transfer, invoice, DC) through the host wiring.</summary>
    public class SapImportTests
    {
        /// <summary>
        /// Action names sent as formAction, which the host uses to choose the provider.
        /// </summary>
        private const string PurchaseOrder = "SAP Purchase Order Pre Action Provider";
        private const string Transfer = "SAP Internal Transfer Pre Action Provider";
        private const string Invoice = "CALBETRA SAP Invoice";
        private const string Dc = "SAP Dc Pre Action Provider";

        /// <summary>
        /// Purchase order from customer C100, billed from contact 100's only address, at plant B01,
        /// for 8 of SKU1 at 100 each.
        /// </summary>
        private const string PoPayload = """
            { "isintegration": true, "orderno": "PO-1", "orderdate": "2024-05-02", "sapcin": "C100", "billfrom": "Chennai", "plantcode": "B01",
              "orderitems": [ { "materialcode": "SKU1", "quantity": 8, "rowtotal": 800, "unitprice": 100 } ] }
            """;
        /// <summary>
        /// Transfer of 23 of SKU1 from portal XB01 to portal XB02, not cancelled.
        /// </summary>
        private const string TransferPayload = """
            { "isintegration": true, "istransfer": true, "trasferdate": "2024-05-03", "salestransferno": "ST-1", "purchasetransferno": "PT-1",
              "sourceportalcode": "XB01", "destinationportalcode": "XB02", "trasferitems": [ { "productcode": "SKU1", "quantity": 23 } ], "cancelled": false }
            """;
        /// <summary>
        /// Invoice INV-1 against DC-1, with SKU1 taxed by CGST and SGST and SKU2 by IGST, both at
        /// 18%. The assessable total is 500, or 590 with tax.
        /// </summary>
        private const string InvoicePayload = """
            { "isintegration": true, "InvoiceNo": "INV-1", "InvoiceDate": "2024-05-04", "OrderNo": "DC-1", "CustomerCode": "C100", "PlantCode": "P1",
              "PayTerm": "Net 30", "DeliveryNumber": "DL-1", "TotalAmount": 590, "AssessableAmount": 500, "DiscountAmount": 0, "Cancelled": false,
              "InvoiceItems": [
                { "MaterialCode": "SKU1", "Quantity": 4, "UnitPrice": 100, "RowTotal": 400, "TotalAmount": 472, "RowDiscount": 0, "AssessableAmount": 400,
                  "LineitemNo": "10", "CGST": 36, "SGST": 36, "IGST": 0, "TaxRate": 18 },
                { "MaterialCode": "SKU2", "Quantity": 1, "UnitPrice": 100, "RowTotal": 100, "TotalAmount": 118, "RowDiscount": 0, "AssessableAmount": 100,
                  "LineitemNo": "20", "CGST": 0, "SGST": 0, "IGST": 18, "TaxRate": 18 } ] }
            """;
        /// <summary>
        /// DC with an empty orderno, which makes it a new DC rather than an update of an order's
        /// DC.
        /// </summary>
        private const string DcPayload = """
            { "isintegration": true, "orderno": "", "refno": "INV-9", "dcdate": "2024-05-05", "customercode": "C100", "shipfrom": "B01",
              "invoiceitems": [ { "materialcode": "SKU1", "quantity": 23 } ], "cancelled": false }
            """;

        /// <summary>
        /// DC-1 starts at stage 40, with items 501 and 502 matching order SO-1's 10 and 5 units.
        /// Sales manager 55 covers only lob 7 at address 201, so lob 8 has none. Tax 2 alone has a
        /// branch-wise ledger, for branch 5.
        /// </summary>
        private const string Seed = """
            INSERT INTO unibase_installedapps VALUES (1, 'Galmelio_Extension_Transact_PurchaseOrder_App_PurchaseOrder', 'galmeliotransact_orders'),
                (2, 'Galmelio_Extension_Transact_DC_App_DC', 'galmeliotransact_dcs'), (3, 'SalesOrder', 'galmeliotransact_orders');
            INSERT INTO unibase_stagestatus VALUES (1, 'Open', 1), (2, 'In Progress', 2), (3, 'Completed', 3), (4, 'Cancelled', 4);
            INSERT INTO unibase_stages VALUES (40, 'Draft', 1, 2, 1), (41, 'Delivered', 3, 2, 2), (42, 'Void', 4, 2, 3),
                (50, 'Open', 1, 3, 1), (51, 'Partly Delivered', 2, 3, 2), (52, 'Delivered', 3, 3, 3);
            INSERT INTO sprlcrm_contactdetails (contactid, sapcin) VALUES (100, 'C100');
            INSERT INTO galmeliocrm_contacts (contactid, contactname) VALUES (100, 'Acme Tyres'), (101, 'Ravi');
            INSERT INTO galmeliocrm_organizations (organizationid, defaultorgcontactid) VALUES (100, 101);
            INSERT INTO galmeliocrm_contactaddress (contactaddressid, contactid, addressname) VALUES (201, 100, 'Chennai');
            INSERT INTO galmeliocrm_branches (branchid, branchcode, shortcode, companyid, branchtypeid, defaultwarehouseid)
                VALUES (5, 'B01', 'P1', 1, 2, 9), (6, 'B02', 'D2', 2, 1, 0);
            INSERT INTO galmeliotransact_lobs VALUES (7, 'Tyres'), (8, 'Tubes');
            INSERT INTO galmeliotransact_items (itemid, itemname, sku, lobid, pricelistid, packcount, packsize)
                VALUES (11, 'Tyre A', 'SKU1', 7, 3, 2, 5), (12, 'Tyre B', 'SKU2', 7, 3, 1, 1), (13, 'Tube', 'SKU3', 8, 3, 0, 0);
            INSERT INTO galmeliotransact_stocks (itemid, currentwarehouseid) VALUES (11, 5), (11, 5), (11, 6);
            INSERT INTO galmeliocrm_salesmanagers (lobid, contactaddressid, employeeid) VALUES (7, 201, 55);
            INSERT INTO galmeliotransact_paymentterms VALUES (1, 'Immediate', 0, 0, 1), (2, 'Net 30', 30, 0, 0);
            INSERT INTO galmeliotransact_orgpaymentterms (organizationid, lobid, paymenttermid) VALUES (100, 7, 2);
            INSERT INTO unibase_series VALUES (30, 2, 1);
            INSERT INTO galmeliotransact_seriessettings (lobid, branchid, installedappid, seriesid) VALUES (7, 5, 2, 31);
            INSERT INTO galmeliotransact_orders (orderid, orderno, organizationid, orgcontactid, salespersonid, lobid, installedappid, stageid, versionguid)
                VALUES (1, 'SO-1', 100, 101, 56, 7, 3, 50, 'og');
            INSERT INTO galmeliotransact_orderitems (orderitemid, orderid, itemid, quantity) VALUES (601, 1, 11, 10), (602, 1, 12, 5);
            INSERT INTO galmeliotransact_dcs (dcid, dcno, orderid, dctypeid, lobid, shipfromaddressid, shiptoaddressid, installedappid, stageid, versionguid)
                VALUES (1, 'DC-1', 1, 2, 7, 5, 201, 2, 40, 'dg');
            INSERT INTO galmeliotransact_dcitems (dcitemid, dcid, itemid, orderitemid, orderid, quantity, deliveredqty)
                VALUES (501, 1, 11, 601, 1, 10, 10), (502, 1, 12, 602, 1, 5, 5);
            INSERT INTO galmeliotransact_taxgroups VALUES (70, 'Output GST 18%'), (71, 'Output IGST 18%');
            INSERT INTO galmeliotransact_ledgerdefinitions (invoicetypeid, invoicemodeid, lobid, taxgroupid, ledgerid) VALUES (1, 2, 7, 70, 800), (1, 2, 7, 71, 801);
            INSERT INTO galmeliotransact_taxes VALUES (1, 70, 1, 'CGST', 810, 0), (2, 70, 2, 'SGST', 811, 1), (3, 71, 3, 'IGST', 813, 0);
            INSERT INTO galmeliotransact_branchwiseledgers (taxid, branchid, ledgerid) VALUES (2, 5, 812);
            """;

        private readonly TestHost _host = new TestHost();

        /// <summary>Seeds, sets (or with no value removes) the payload's values at the comma-separated JSON paths, and runs the form action.</summary>
        private JObject Run(string action, string payload, string seed = "", string paths = null, string value = null)
        {
            // The extra SQL runs after the shared seed, so it can delete or update seeded rows.
            _host.Seed(Seed + seed);
            var values = JObject.Parse(payload);
            // The same value, parsed as relaxed JSON such as single-quoted text, is applied to
            // every comma-separated path. With no paths the payload is sent unchanged.
            foreach (var path in paths?.Split(',') ?? new string[0])
            {
                var token = values.SelectToken(path);
                // For a property path the parent is the JProperty, so the whole key is dropped
                // rather than set to null.
                if (value == null)
                    token.Parent.Remove();
                else
                    token.Replace(JToken.Parse(value));
            }
            var request = new JObject { ["user"] = new JObject { ["userId"] = 5, ["name"] = "Asha" }, ["formAction"] = action, ["object"] = values };
            // Only the "response" part is returned, and tests read Status, Message and Result from
            // it.
            return (JObject)_host.Run(request.ToString())["response"];
        }

        private static JToken Obj(JObject response) => response["Result"]["Obj"];

        [Fact]
        public void PurchaseOrderTakesTheFormValuesFromSap()
        {
            var obj = Obj(Run(PurchaseOrder, PoPayload));

            // The purchase order app is installed app 1, and the new order has id 0.
            Assert.Equal(1, (long)obj["installedappid"]);
            Assert.Equal(("PO-1", 0L, 2L, 10L), ((string)obj["orderno"], (long)obj["orderid"], (long)obj["ordertypeid"], (long)obj["division"]));
            // C100 resolves to contact 100, then organization 100 and its default org contact 101.
            Assert.Equal((100L, 101L), ((long)obj["organizationid"], (long)obj["orgcontactid"]));
            // Contact 100's address 201, matched by the billfrom name, fills the branch, bill-from
            // and ship-from ids.
            Assert.Equal((201L, 201L, 201L), ((long)obj["branchid"], (long)obj["billfromaddressid"], (long)obj["shipfromaddressid"]));
            // Plant B01 resolves to branch 5, which gives the billing and shipping ids and company
            // 1.
            Assert.Equal((5L, 5L, 1L), ((long)obj["billingaddressid"], (long)obj["shippingaddressid"], (long)obj["companyid"]));
            // Lob 7 comes from SKU1, sales person 55 from lob 7's sales manager at address 201,
            // and term 2 from the organization's term for that lob.
            Assert.Equal((7L, 55L, 2L), ((long)obj["lobid"], (long)obj["salespersonid"], (long)obj["paymenttermid"]));
            var item = JArray.Parse((string)obj["OrderItems"]).Single();
            // AvailableQty 2 counts the two stock rows of item 11 in warehouse 5. Its third row,
            // in warehouse 6, is left out.
            Assert.Equal((11L, 3L, 8m, 8m, 2m, 800m, 100m), ((long)item["ItemId"], (long)item["PriceListId"], (decimal)item["Quantity"], (decimal)item["Packs"],
                (decimal)item["AvailableQty"], (decimal)item["RowTotal"], (decimal)item["UnitPrice"]));
        }

        [Fact]
        public void PurchaseOrderWithoutTermForTheLobTakesTheDefaultTerm()
        {
            // With no organization term the order takes term 1, the seeded Immediate term.
            var obj = Obj(Run(PurchaseOrder, PoPayload, "DELETE FROM galmeliotransact_orgpaymentterms;"));

            Assert.Equal(1, (long)obj["paymenttermid"]);
        }

        [Theory]
        [InlineData("orderno", null, "OrderNo is Mandatory")]
        [InlineData("orderno", "'SO-1'", "OrderNo - 'SO-1' already exists")]
        [InlineData("sapcin", "'C9'", "SAPCIN - C9 Not Found")]
        [InlineData("billfrom", "'Salem'", "BillFrom - Salem Not Found")]
        [InlineData("orderitems[0].materialcode", "'NOPE'", "Item with SKU NOPE not found")]
        [InlineData("orderitems[0].materialcode", "'SKU3'", "Sales Person not found for Lob - Tubes, Branch - Chennai")]
        [InlineData("orderitems", "[{ materialcode: 'SKU1', quantity: 1, rowtotal: 1, unitprice: 1 }, { materialcode: 'SKU3', quantity: 1, rowtotal: 1, unitprice: 1 }]",
            "Items are from multiple Lobs")]
        public void PurchaseOrderRejectsMissingOrUnknownValues(string path, string value, string message)
        {
            // The mixed-lob case pairs SKU1 of lob 7 with SKU3 of lob 8. SKU3 alone fails on the
            // sales person, since no sales manager covers lob 8, and the message names the lob and
            // the address.
            Assert.Equal(message, (string)Run(PurchaseOrder, PoPayload, "", path, value)["Message"]);
        }

        [Fact]
        public void InternalTransferTakesTheDcValuesFromSap()
        {
            var obj = Obj(Run(Transfer, TransferPayload));

            // The sales and purchase transfer numbers become refno and purchaserefno, and the DC
            // date is the trasferdate text.
            Assert.Equal((2L, true, "ST-1", "PT-1", "2024-05-03"), ((long)obj["dctypeid"], (bool)obj["istransfer"], (string)obj["refno"], (string)obj["purchaserefno"], (string)obj["dcdate"]));
            // Portal codes lose their first character, so XB01 is branch 5 and XB02 branch 6,
            // which give the from and to addresses.
            Assert.Equal((5L, 5L, 6L, 6L), ((long)obj["shipfromaddressid"], (long)obj["billfromaddressid"], (long)obj["shiptoaddressid"], (long)obj["billtoaddressid"]));
            // Company 2 is destination branch 6's. Series 31 is the setting for lob 7, branch 5
            // and app 2.
            Assert.Equal((2L, 7L, 31L), ((long)obj["companyid"], (long)obj["lobid"], (long)obj["seriesid"]));
            var item = JArray.Parse((string)obj["DcItem"]).Single();
            // 23 units of SKU1 come out as 2 packs and 1 piece.
            Assert.Equal((11L, 23m, 2m, 1m), ((long)item["ItemId"], (decimal)item["Quantity"], (decimal)item["Packs"], (decimal)item["Pieces"]));
        }

        [Fact]
        public void InternalTransferWithoutSeriesSettingTakesTheActiveSeries()
        {
            // Without a series setting the series is 30, from unibase_series.
            Assert.Equal(30, (long)Obj(Run(Transfer, TransferPayload, "DELETE FROM galmeliotransact_seriessettings;"))["seriesid"]);
        }

        [Theory]
        [InlineData(null, "2,3")]
        [InlineData("salestransferno", "3")]
        public void CancelledTransferVoidsItsSalesAndPurchaseDcs(string missing, string voided)
        {
            // Besides DC-1, sales DC 2 (ST-1) and purchase DC 3 (PT-1) exist. The cancelled
            // transfer moves both to stage 42, or only DC 3 when salestransferno is absent.
            var response = Run(Transfer, TransferPayload.Replace("\"cancelled\": false", "\"cancelled\": true"),
                "INSERT INTO galmeliotransact_dcs (dcid, refno, dctypeid, installedappid, stageid, versionguid) VALUES (2, 'ST-1', 2, 2, 40, 's'), (3, 'PT-1', 1, 2, 41, 'p');", missing);

            // A cancellation answers status 200 with no form object.
            Assert.Equal(200, (int)response["Status"]);
            Assert.Equal(JTokenType.Null, Obj(response).Type);
            // group_concat over the ordered subquery lists the voided ids in order, such as "2,3".
            Assert.Equal(voided, _host.Scalar("SELECT group_concat(dcid) FROM (SELECT dcid FROM galmeliotransact_dcs WHERE stageid = 42 ORDER BY dcid)"));
        }

        /// <summary>
        /// Source portal XZZ is reported as ZZ, since the first character is dropped before the
        /// lookup. The not-generated message ends in a space.
        /// </summary>
        [Theory]
        [InlineData("", "cancelled", "true", "Dc is not generated yet with RefNo: ST-1 ")]
        [InlineData("INSERT INTO galmeliotransact_dcs (refno, dctypeid) VALUES ('ST-1', 2);", null, null, "Sales Transfer already Exist  (ST-1)")]
        [InlineData("", "sourceportalcode", "'XZZ'", "Source Portal ZZ Not Found")]
        [InlineData("", "destinationportalcode", null, "Destination Portal is Mandatory")]
        [InlineData("", "trasferitems[0].productcode", "'NOPE'", "Item with SKU NOPE not found")]
        [InlineData("", "trasferitems", "[{ productcode: 'SKU1', quantity: 1 }, { productcode: 'SKU3', quantity: 1 }]", "Items are from multiple Lobs")]
        public void InternalTransferRejectsMissingOrUnknownValues(string seed, string path, string value, string message)
        {
            Assert.Equal(message, (string)Run(Transfer, TransferPayload, seed, path, value)["Message"]);
        }

        /// <summary>
        /// Without isintegration the values follow the form. Transfertype 1 turns a sales transfer
        /// into dctypeid 1 with istransfer false, and a DC of order 1 with no id starts at stage
        /// 40.
        /// </summary>
        [Theory]
        [InlineData(Transfer, "{ transfertype: 1, dctypeid: 2, istransfer: true }", "{ dctypeid: 1, istransfer: false }")]
        [InlineData(Dc, "{ dcid: 0, orderid: 1 }", "{ stageid: 40 }")]
        public void FormValuesWithoutIntegrationFollowTheForm(string action, string payload, string expected)
        {
            var obj = Obj(Run(action, payload));

            // Values are compared through ToString, so only the printed value matters.
            foreach (var property in JObject.Parse(expected).Properties())
                Assert.Equal(property.Value.ToString(), obj[property.Name].ToString());
        }

        [Fact]
        public void InvoiceOfADcTakesTheFormValuesFromSap()
        {
            var obj = Obj(Run(Invoice, InvoicePayload));

            // journalno and journaldate come from InvoiceNo and InvoiceDate, and refno from
            // DeliveryNumber. A new journal has id 0.
            Assert.Equal(("INV-1", new DateTime(2024, 5, 4), "DL-1", 0L), ((string)obj["journalno"], (DateTime)obj["journaldate"], (string)obj["refno"], (long)obj["journalid"]));
            // OrderNo DC-1 resolves to DC 1 and its order 1. The order's organization, contact and
            // sales person 56 are taken, not the sales manager 55.
            Assert.Equal((1L, 1L, 100L, 101L, 56L), ((long)obj["dcid"], (long)obj["orderid"], (long)obj["organizationid"], (long)obj["orgcontactid"], (long)obj["salespersonid"]));
            // Bill-to and ship-to come from the DC's ship-to 201. Plant P1 matches branch 5 by
            // short code, and that branch's default warehouse 9 is the ship-from.
            Assert.Equal((201L, 201L, 5L, 9L, 5L), ((long)obj["billtoaddressid"], (long)obj["shiptoaddressid"], (long)obj["billfromaddressid"], (long)obj["shipfromaddressid"], (long)obj["branchid"]));
            // PayTerm Net 30 gives term 2 and a due date of 2024-05-04 + 30 days = 2024-06-03. Tax
            // is 590 − 500 = 90, the same as 36 + 36 + 18.
            Assert.Equal((2L, new DateTime(2024, 6, 3), 90m, 590m), ((long)obj["paymenttermid"], (DateTime)obj["duedate"], (decimal)obj["taxamount"], (decimal)obj["totalamount"]));
            var items = obj["invoiceitems"];
            // The first line matches DC item 501 and order item 601. Its CGST and SGST at 18% pick
            // tax group 70, whose ledger definition gives account 800.
            Assert.Equal((11L, 501L, 601L, 70L, 800L), ((long)items[0]["ItemId"], (long)items[0]["DcItemId"], (long)items[0]["OrderItemId"], (long)items[0]["TaxGroupId"], (long)items[0]["AccountId"]));
            // CGST keeps its tax ledger 810. SGST takes the branch-wise ledger 812 for branch 5
            // instead of 811.
            Assert.Equal(new[] { 810L, 812L }, items[0]["InvoiceItemTaxes"].Select(t => (long)t["AccountId"]));
            Assert.Equal((502L, 71L, 801L), ((long)items[1]["DcItemId"], (long)items[1]["TaxGroupId"], (long)items[1]["AccountId"]));
            // The IGST line takes group 71, account 801, and a single IGST tax of 18 on ledger
            // 813.
            Assert.Equal((813L, 18m), ((long)items[1]["InvoiceItemTaxes"].Single()["AccountId"], (decimal)items[1]["InvoiceItemTaxes"].Single()["TaxAmount"]));
        }

        [Fact]
        public void InvoiceItemWithoutRowNumberIsNotNarrowedByTheRowNumberOfTheItemBefore()
        {
            // Rows 701 and 702 are items already saved with row numbers 10 and 20. The second
            // payload line loses its LineitemNo.
            var obj = Obj(Run(Invoice, InvoicePayload, "INSERT INTO galmeliotransact_invoiceitems (invoiceitemid, journalid, itemid, rowno) VALUES (701, 0, 11, '10'), (702, 0, 12, '20');",
                "InvoiceItems[1].LineitemNo"));

            // The second line still finds 702 by item 12. Had it kept the first line's row number
            // 10, no seeded row would match.
            Assert.Equal(new[] { 701L, 702L }, obj["invoiceitems"].Select(i => (long)i["InvoiceItemId"]));
        }

        [Fact]
        public void InvoiceByCustomerCodeTakesTheOrganizationAndItsSalesManager()
        {
            // Without OrderNo the invoice has no DC or order. It takes organization 100 from
            // CustomerCode C100, and lob 7's sales manager 55 at address 201.
            var obj = Obj(Run(Invoice, InvoicePayload, "", "OrderNo"));

            Assert.Equal((0L, 0L, 100L, 101L, 55L), ((long)obj["dcid"], (long)obj["orderid"], (long)obj["organizationid"], (long)obj["orgcontactid"], (long)obj["salespersonid"]));
            Assert.Equal(0L, (long)obj["invoiceitems"][0]["DcItemId"]);
        }

        [Fact]
        public void CancelledInvoiceAnswersTheExistingJournal()
        {
            // A cancelled invoice whose number exists answers journal 900 as both journalid and
            // invoiceid, marked cancelled.
            var obj = Obj(Run(Invoice, InvoicePayload, "INSERT INTO galmeliotransact_journals (journalid, journalno) VALUES (900, 'INV-1');", "Cancelled", "true"));

            Assert.Equal((900L, 900L, true), ((long)obj["journalid"], (long)obj["invoiceid"], (bool)obj["iscancelled"]));
        }

        /// <summary>
        /// The tax group name is built from the rate, so 12% looks for "Output GST 12%", which no
        /// seeded group matches. Removing DC item 502 leaves SKU2 outside DC-1, and 11 of SKU1
        /// exceeds the DC's 10.
        /// </summary>
        [Theory]
        [InlineData("INSERT INTO galmeliotransact_journals (journalid, journalno) VALUES (900, 'INV-1');", null, null, "Invoice is already generated  with InvoiceNo: INV-1")]
        [InlineData("", "Cancelled", "true", "Invoice is not generated yet with InvoiceNo: INV-1 to Void")]
        [InlineData("DELETE FROM sprlcrm_contactdetails;", "OrderNo", "'null'", "SAPCIN - C100 Not Found")]
        [InlineData("", "InvoiceItems[0].MaterialCode", "'NOPE'", "Item With SKU NOPE Does Not Exist ")]
        [InlineData("", "InvoiceItems[0].Quantity", "11", "Quantity should not be greater than Dc quantity for SKU1")]
        [InlineData("DELETE FROM galmeliotransact_dcitems WHERE dcitemid = 502;", null, null, "Material Not Exist in DC-1")]
        [InlineData("", "InvoiceItems[0].TaxRate", "12", "Tax Group Output GST 12% Not Found For SKU SKU1")]
        [InlineData("DELETE FROM galmeliotransact_ledgerdefinitions;", null, null, "Account Not Configured for the item ")]
        [InlineData("", "InvoiceDate", null, "InvoiceDate is Mandatory")]
        [InlineData("", "OrderNo,CustomerCode", null, "OrderNo or CustomerCode is Mandatory")]
        [InlineData("", "PlantCode", null, "PlantCode is Mandatory")]
        [InlineData("", "InvoiceItems", null, "InvoiceItems is Mandatory")]
        [InlineData("", "InvoiceItems[1].MaterialCode", null, "MaterialCode is Mandatory")]
        public void InvoiceRejectsExistingMissingOrUnknownValues(string seed, string path, string value, string message)
        {
            Assert.Equal(message, (string)Run(Invoice, InvoicePayload, seed, path, value)["Message"]);
        }

        [Fact]
        public void DcWithoutNumberTakesANewDcsValuesFromSap()
        {
            var obj = Obj(Run(Dc, DcPayload));

            // The description holds the refno in lower case as JSON text.
            Assert.Contains("\"refno\":\"inv-9\"", (string)obj["description"]);
            // The new DC takes organization 100 from customer code C100, and its refno from the
            // payload.
            Assert.Equal((2L, false, "INV-9", 100L, 5L), ((long)obj["dctypeid"], (bool)obj["istransfer"], (string)obj["refno"], (long)obj["organizationid"], (long)obj["salespersonid"]));
            // Ship-from B01 is branch 5 of company 1, and billing and shipping go to contact 100's
            // address 201.
            Assert.Equal((5L, 1L, 201L, 201L), ((long)obj["shipfromaddressid"], (long)obj["companyid"], (long)obj["billtoaddressid"], (long)obj["shiptoaddressid"]));
            // Lob 7 comes from SKU1, and series 31 from the setting for lob 7, branch 5 and app 2.
            Assert.Equal((7L, 31L), ((long)obj["lobid"], (long)obj["seriesid"]));
            var item = JArray.Parse((string)obj["DcItem"]).Single();
            Assert.Equal((11L, 23m, 2m, 1m), ((long)item["ItemId"], (decimal)item["DeliveredQty"], (decimal)item["Packs"], (decimal)item["Pieces"]));
        }

        /// <summary>
        /// Delivering 8 of the ordered 10 of SKU1 leaves the order at stage 51 with status 2.
        /// Delivering 10 of SKU1 and 5 of SKU2 covers it all and moves it to stage 52 with status
        /// 3.
        /// </summary>
        [Theory]
        [InlineData("[{ materialcode: 'SKU1', quantity: 8 }]", 1L, 8, "51|2")]
        [InlineData("[{ materialcode: 'SKU1', quantity: 10 }, { materialcode: 'SKU2', quantity: 5 }]", 2L, 10, "52|3")]
        public void DcOfAnOrderSavesItsItemsAndMovesTheOrder(string items, long dcItems, int delivered, string orderStageAndStatus)
        {
            // Setting orderno to DC-1 turns the run into an update of seeded DC 1 with the given
            // items.
            var response = Run(Dc, DcPayload.Replace("\"orderno\": \"\"", "\"orderno\": \"DC-1\""), "", "invoiceitems", items);

            Assert.Equal("Dc Updated Sucessfully", (string)response["Message"]);
            // Items left out of the payload are dropped from the DC, so one item leaves one row.
            Assert.Equal(dcItems, _host.Scalar("SELECT COUNT(*) FROM galmeliotransact_dcitems WHERE dcid = 1"));
            // The delivered quantity is replaced by the payload's, and the row gets branch 5.
            Assert.Equal($"{delivered}|5", _host.Scalar("SELECT CAST(deliveredqty AS INTEGER) || '|' || branchid FROM galmeliotransact_dcitems WHERE dcitemid = 501"));
            // The DC takes the refno and date and moves from stage 40 to 41.
            Assert.Equal("INV-9|41|2024-05-05", _host.Scalar("SELECT refno || '|' || stageid || '|' || date(dcdate) FROM galmeliotransact_dcs WHERE dcid = 1"));
            Assert.Equal(orderStageAndStatus, _host.Scalar("SELECT stageid || '|' || statusid FROM galmeliotransact_orders WHERE orderid = 1"));
        }

        [Fact]
        public void NewDcItemJustUnderTwoPacksTakesOnePackAndTheRestInPieces()
        {
            // 1999 is one unit short of two packs of 1000, so it must come out as 1 pack and 999
            // pieces, not 2 packs.
            var obj = Obj(Run(Dc, DcPayload, "UPDATE galmeliotransact_items SET packcount = 1000, packsize = 1;", "invoiceitems[0].quantity", "1999"));

            var item = JArray.Parse((string)obj["DcItem"]).Single();
            Assert.Equal((1m, 999m), ((decimal)item["Packs"], (decimal)item["Pieces"]));
        }

        [Fact]
        public void DcOfAnOrderSavesAnItemJustUnderTwoPacksAsOnePackAndTheRestInPieces()
        {
            // The same split holds when an order's DC item is saved to the table.
            Run(Dc, DcPayload.Replace("\"orderno\": \"\"", "\"orderno\": \"DC-1\""), "UPDATE galmeliotransact_items SET packcount = 1000, packsize = 1;", "invoiceitems[0].quantity", "1999");

            Assert.Equal("1|999", _host.Scalar("SELECT packs || '|' || pieces FROM galmeliotransact_dcitems WHERE dcitemid = 501"));
        }

        [Theory]
        [InlineData("'INV-9'", "Invoice Cancelled Successfully", 42L)]
        [InlineData("''", "RefNo is Mandatory", 40L)]
        public void CancelledDcVoidsThePurchaseDcOfTheInvoice(string refNo, string message, long stageId)
        {
            // DC 2 with refno INV-9 sits at stage 40. A cancel with that refno moves it to 42,
            // while an empty refno is refused and leaves it at 40.
            var response = Run(Dc, DcPayload.Replace("\"cancelled\": false", "\"cancelled\": true"),
                "INSERT INTO galmeliotransact_dcs (dcid, refno, dctypeid, installedappid, stageid, versionguid) VALUES (2, 'INV-9', 2, 2, 40, 'p');", "refno", refNo);

            Assert.Equal(message, (string)response["Message"]);
            Assert.Equal(stageId, _host.Scalar("SELECT stageid FROM galmeliotransact_dcs WHERE dcid = 2"));
        }

        /// <summary>
        /// The two order cases differ only in DC-1's refno and stage. INV-8 does not match the
        /// payload's INV-9, while INV-9 at stage 41 counts as an existing invoice. Emptying both
        /// series tables leaves no series to fall back on.
        /// </summary>
        [Theory]
        [InlineData("INSERT INTO galmeliotransact_dcs (refno, dctypeid) VALUES ('INV-9', 2);", null, null, "DC is already generated  with RefNo: INV-9")]
        [InlineData("", "cancelled", "true", "Dc is not generated yet with RefNo: INV-9 ")]
        [InlineData("UPDATE galmeliotransact_dcs SET refno = 'INV-8';", "orderno", "'DC-1'", "Invoice No : INV-9 not belongs to this Order No- DC-1")]
        [InlineData("UPDATE galmeliotransact_dcs SET refno = 'INV-9', stageid = 41;", "orderno", "'DC-1'", "Invoice already exist - INV-9")]
        [InlineData("", "customercode", "'C9'", "CustomerCode - C9 Not Found")]
        [InlineData("", "shipfrom", "'B9'", "ShipFrom Portal B9 Not Found")]
        [InlineData("", "invoiceitems[0].materialcode", "'NOPE'", "Item with SKU NOPE not found")]
        [InlineData("DELETE FROM galmeliotransact_seriessettings; DELETE FROM unibase_series;", null, null, "Series Not Found")]
        public void DcRejectsExistingMissingOrUnknownValues(string seed, string path, string value, string message)
        {
            Assert.Equal(message, (string)Run(Dc, DcPayload, seed, path, value)["Message"]);
        }
    }
}
