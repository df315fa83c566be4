-- Stand-in for the Unibase/Galmelio host: the host's tables that the plug-in and the stand-in managers read and write.
CREATE TABLE IF NOT EXISTS unibase_installedapps (installedappid INTEGER PRIMARY KEY, appname TEXT, tablename TEXT);
CREATE TABLE IF NOT EXISTS unibase_stagestatus (stagestatusid INTEGER PRIMARY KEY, stagestatusname TEXT, refstatusid INT);
CREATE TABLE IF NOT EXISTS unibase_stages (stageid INTEGER PRIMARY KEY, stagename TEXT, stagestatusid INTEGER, installedappid INTEGER, stageindex INT);
CREATE TABLE IF NOT EXISTS unibase_series (seriesid INTEGER PRIMARY KEY, installedappid INTEGER, isactive BOOLEAN);
CREATE TABLE IF NOT EXISTS unibase_seriessettings (seriessettingid INTEGER PRIMARY KEY, seriestype INT, settingindex INT, ledgerid INTEGER);
CREATE TABLE IF NOT EXISTS unibase_reports (reportid INTEGER PRIMARY KEY, reportname TEXT, reportsql TEXT);
CREATE TABLE IF NOT EXISTS unibase_integrationservices (serviceid INTEGER PRIMARY KEY, servicecode TEXT);
CREATE TABLE IF NOT EXISTS unibase_integrationrequests (requestid INTEGER PRIMARY KEY, servicecode TEXT, payload TEXT, createddate DATETIME);
CREATE TABLE IF NOT EXISTS unibase_tasks (taskid INTEGER PRIMARY KEY, taskname TEXT, installedappid INTEGER, createddate DATETIME);
CREATE TABLE IF NOT EXISTS unibase_apilogs (apilogid INTEGER PRIMARY KEY, statuscode INT, apitypeid INT, apiname TEXT, logsourceid INT, isnew BOOLEAN, totalcount INT,
    refcolumnname1 TEXT, refcolumnvalue1 TEXT, identity TEXT, tenantid INTEGER);
CREATE TABLE IF NOT EXISTS unibasecmn_tags (tagid INTEGER PRIMARY KEY, tagname TEXT, parentid INTEGER);
CREATE TABLE IF NOT EXISTS UnibaseCmn_TagParents (tagparentid INTEGER PRIMARY KEY, tagid INTEGER, parentid INTEGER);
CREATE TABLE IF NOT EXISTS unibasecmn_tagcategories (tagcategoryid INTEGER PRIMARY KEY, name TEXT);
CREATE TABLE IF NOT EXISTS unibasecmn_tagitems (tagitemid INTEGER PRIMARY KEY, tagid INTEGER, tagcategoryid INTEGER, refid INTEGER);
CREATE TABLE IF NOT EXISTS unibasecmn_groupwisetags (groupwisetagid INTEGER PRIMARY KEY, tagid INTEGER, refid INTEGER);

CREATE TABLE IF NOT EXISTS galmeliocrm_contacts (contactid INTEGER PRIMARY KEY, contactname TEXT, legalname TEXT, cin TEXT, contacttypeid INT, accountid INTEGER,
    refcontactid INTEGER, statusid INT, defaultaddressid INTEGER, defaultnumberid INTEGER, defaultemailid INTEGER, defaulturlid INTEGER, tenantid INTEGER, photourl TEXT,
    notes TEXT, titleid INTEGER, galmelioid TEXT, defaultloginphonenumber TEXT, defaultloginemail TEXT, createdby INTEGER, createddate DATETIME);
CREATE TABLE IF NOT EXISTS galmeliocrm_organizations (organizationid INTEGER PRIMARY KEY, organizationgroupid INTEGER, organizationtypeid INTEGER, defaultorgcontactid INTEGER,
    reforgid INTEGER, accountmanagerid INTEGER, statusid INT, stageid INTEGER, stageupdateddate DATETIME, reasonid INTEGER, installedappid INTEGER, versionguid TEXT,
    latid TEXT, lngid TEXT, sourceid INTEGER, ownerid INTEGER, remoteid TEXT, createdby INTEGER, createddate DATETIME, lastupdatedby INTEGER, lastupdateddate DATETIME);
CREATE TABLE IF NOT EXISTS galmeliocrm_orgcontacts (orgcontactid INTEGER PRIMARY KEY, orgid INTEGER);
CREATE TABLE IF NOT EXISTS galmeliocrm_contactnumbers (contactnumberid INTEGER PRIMARY KEY, contactid INTEGER, phonenumber TEXT);
CREATE TABLE IF NOT EXISTS galmeliocrm_states (stateid INTEGER PRIMARY KEY, statename TEXT);
CREATE TABLE IF NOT EXISTS galmeliocrm_cities (cityid INTEGER PRIMARY KEY, cityname TEXT);
CREATE TABLE IF NOT EXISTS galmeliocrm_contactaddress (contactaddressid INTEGER PRIMARY KEY, contactid INTEGER, addressname TEXT, stateid INTEGER, cityid INTEGER);
CREATE TABLE IF NOT EXISTS galmeliocrm_salesmanagers (salesmanagerid INTEGER PRIMARY KEY, lobid INTEGER, contactaddressid INTEGER, employeeid INTEGER);
CREATE TABLE IF NOT EXISTS galmeliocrm_branches (branchid INTEGER PRIMARY KEY, branchcode TEXT, shortcode TEXT, companyid INTEGER, branchtypeid INT,
    defaultwarehouseid INTEGER);

CREATE TABLE IF NOT EXISTS galmeliotransact_lobs (lobid INTEGER PRIMARY KEY, lobname TEXT);
CREATE TABLE IF NOT EXISTS galmeliotransact_items (itemid INTEGER PRIMARY KEY, itemname TEXT, sku TEXT, lobid INTEGER, pricelistid INTEGER, packcount DECIMAL, packsize DECIMAL,
    inventorytypeid INT, taxrate DECIMAL);
CREATE TABLE IF NOT EXISTS galmeliotransact_stocks (stockid INTEGER PRIMARY KEY, serialno TEXT, itemid INTEGER, stockstatusid INT, currentwarehouseid INTEGER,
    lastupdatedby INTEGER, lastupdateddate DATETIME);
CREATE TABLE IF NOT EXISTS galmeliotransact_orders (orderid INTEGER PRIMARY KEY, orderno TEXT, orderdate DATETIME, ordertypeid INT, organizationid INTEGER, orgcontactid INTEGER,
    salespersonid INTEGER, paymentmethodid INTEGER, lobid INTEGER, branchid INTEGER, billingaddressid INTEGER, istaxinclusive BOOLEAN, totalamount DECIMAL, taxamount DECIMAL,
    discountamount DECIMAL, statusid INT, stageid INTEGER, installedappid INTEGER, versionguid TEXT);
CREATE TABLE IF NOT EXISTS galmeliotransact_orderitems (orderitemid INTEGER PRIMARY KEY, orderid INTEGER, itemid INTEGER, pricelistid INTEGER, quantity DECIMAL, packs DECIMAL,
    pieces DECIMAL, packcount DECIMAL, packsize DECIMAL, unitprice DECIMAL, discountvalue DECIMAL, discountpercent DECIMAL, rowtotal DECIMAL, taxtotal DECIMAL,
    rowdiscount DECIMAL, exchangedc BOOLEAN, statusid INT);
CREATE TABLE IF NOT EXISTS galmeliotransact_dcs (dcid INTEGER PRIMARY KEY, dcno TEXT, refno TEXT, purchaserefno TEXT, dcdate DATETIME, dctypeid INT, istransfer BOOLEAN,
    description TEXT, orderid INTEGER, organizationid INTEGER, lobid INTEGER, shipfromaddressid INTEGER, shiptoaddressid INTEGER, installedappid INTEGER, stageid INTEGER,
    versionguid TEXT, lastupdatedby INTEGER, lastupdateddate DATETIME);
CREATE TABLE IF NOT EXISTS galmeliotransact_dcitems (dcitemid INTEGER PRIMARY KEY, dcid INTEGER, itemid INTEGER, orderitemid INTEGER, orderid INTEGER, quantity DECIMAL,
    deliveredqty DECIMAL, damagedqty DECIMAL, packs DECIMAL, pieces DECIMAL, mrpid INTEGER, mrp DECIMAL, batchid INTEGER, lobid INTEGER, dctypeid INT, branchid INTEGER,
    createdby INTEGER, createddate DATETIME, lastupdatedby INTEGER, lastupdateddate DATETIME);
CREATE TABLE IF NOT EXISTS galmeliotransact_autoinvoices (autoinvoiceid INTEGER PRIMARY KEY, description TEXT, dcid INTEGER, apilogid TEXT, createddate DATETIME);
CREATE TABLE IF NOT EXISTS galmeliotransact_seriessettings (seriessettingid INTEGER PRIMARY KEY, lobid INTEGER, branchid INTEGER, installedappid INTEGER, seriesid INTEGER);
CREATE TABLE IF NOT EXISTS galmeliotransact_plans (planid INTEGER PRIMARY KEY, offerid INTEGER);
CREATE TABLE IF NOT EXISTS galmeliotransact_planitems (planitemid INTEGER PRIMARY KEY, planid INTEGER, itemid INTEGER, statusid INT, createdby INTEGER, createddate DATETIME,
    lastupdatedby INTEGER, lastupdateddate DATETIME);
CREATE TABLE IF NOT EXISTS galmeliopaybacks_loyaltyaudits (loyaltyauditid INTEGER PRIMARY KEY, contactid INTEGER, stockid INTEGER, gifttedstatus BOOLEAN, gifteddate DATETIME,
    lastupdatedby INTEGER, lastupdateddate DATETIME);

CREATE TABLE IF NOT EXISTS galmeliotransact_paymentterms (paymenttermid INTEGER PRIMARY KEY, paymenttermname TEXT, duedays INT, applyonamount BOOLEAN, isdefault BOOLEAN);
CREATE TABLE IF NOT EXISTS galmeliotransact_paymenttermitems (paymenttermitemid INTEGER PRIMARY KEY, paymenttermid INTEGER, fromdays INT, todays INT, duetypeid INT,
    latefee DECIMAL, latetenure INT, enableaging BOOLEAN);
CREATE TABLE IF NOT EXISTS galmeliotransact_orgpaymentterms (orgpaymenttermid INTEGER PRIMARY KEY, organizationid INTEGER, lobid INTEGER, paymenttermid INTEGER);
CREATE TABLE IF NOT EXISTS galmeliotransact_journals (journalid INTEGER PRIMARY KEY, journalno TEXT, journaldate DATETIME, journaltypeid INT, contactid INTEGER,
    orgcontactid INTEGER, lobid INTEGER, paymenttermid INTEGER, duedate DATETIME, totalamount DECIMAL, paidamount DECIMAL, clearanceamount DECIMAL, assessableamount DECIMAL,
    paymentstatusid INT);
CREATE TABLE IF NOT EXISTS galmeliotransact_invoiceitems (invoiceitemid INTEGER PRIMARY KEY, journalid INTEGER, itemid INTEGER, rowno TEXT);
CREATE TABLE IF NOT EXISTS galmeliotransact_journalentries (journalentryid INTEGER PRIMARY KEY, journalid INTEGER, ledgerid INTEGER, transactiontype TEXT, amount DECIMAL,
    lanno TEXT, entryalloctype TEXT, isdeleted BOOLEAN, reftransactionid TEXT);
CREATE TABLE IF NOT EXISTS galmeliotransact_journalallocs (journalallocid INTEGER PRIMARY KEY, journalid INTEGER, alloctypeid INT, debit DECIMAL, credit DECIMAL,
    drjournalid INTEGER, crjournalid INTEGER, amount DECIMAL, lanno TEXT, isdeleted BOOLEAN, entryalloctype TEXT, transactiontype TEXT);
CREATE TABLE IF NOT EXISTS galmeliotransact_ledgers (ledgerid INTEGER PRIMARY KEY, ledgername TEXT, contactid INTEGER);
CREATE TABLE IF NOT EXISTS galmeliotransact_ledgerdefinitions (ledgerdefinitionid INTEGER PRIMARY KEY, invoicetypeid INT, invoicemodeid INT, lobid INTEGER, taxgroupid INTEGER,
    ledgerid INTEGER);
CREATE TABLE IF NOT EXISTS galmeliotransact_paymentseries (paymentseriesid INTEGER PRIMARY KEY, seriesid INTEGER, journaltypeid INT, branchid INTEGER, ledgerid INTEGER,
    paymenttypeid INT, paymentmodeid INT, isdefault BOOLEAN);
CREATE TABLE IF NOT EXISTS galmeliotransact_payments (paymentid INTEGER PRIMARY KEY, journalid TEXT, journalno TEXT, journaldate DATETIME, branchid INTEGER, paymenttypeid INT,
    paymentmodeid INT, seriesid INTEGER, refdate DATETIME, refno TEXT, refid TEXT, chequeno TEXT, bankid INTEGER, bankrefno TEXT, bankrefdate DATETIME, bankbranch TEXT,
    contactid INTEGER, paymententries TEXT, dues TEXT, createdby INTEGER, createddate DATETIME);
CREATE TABLE IF NOT EXISTS galmeliotransact_taxgroups (taxgroupid INTEGER PRIMARY KEY, taxgroupname TEXT);
CREATE TABLE IF NOT EXISTS galmeliotransact_taxes (taxid INTEGER PRIMARY KEY, taxgroupid INTEGER, taxcodeid INTEGER, taxcodename TEXT, ledgerid INTEGER, isbranchwiseledger BOOLEAN);
CREATE TABLE IF NOT EXISTS galmeliotransact_branchwiseledgers (branchwiseledgerid INTEGER PRIMARY KEY, taxid INTEGER, branchid INTEGER, ledgerid INTEGER);

CREATE TABLE IF NOT EXISTS Forms (
    FormId INTEGER PRIMARY KEY,
    Name TEXT NOT NULL UNIQUE,
    DBTableName TEXT NOT NULL
);

INSERT OR IGNORE INTO Forms (Name, DBTableName) VALUES
    ('Galmelio.CRM.Organization_In_AdminConsole', 'galmeliocrm_organizations'),
    ('Galmelio.CRM.Organization_In_UserConsole', 'galmeliocrm_organizations');

CREATE TABLE IF NOT EXISTS galmeliotransact_paymentstatuses (
    paymentstatusid INTEGER PRIMARY KEY,
    refpaymentid INTEGER,
    calbetrapaymentid INTEGER,
    statusid INTEGER,
    statusdate TEXT,
    specificationvalueid INTEGER,
    confirmationno TEXT,
    comments TEXT,
    createdby INTEGER,
    createddate TEXT,
    lastupdatedby INTEGER,
    lastupdateddate TEXT,
    versionguid TEXT,
    tenantid INTEGER
);

CREATE TABLE IF NOT EXISTS galmeliocrm_contactaffts (
    contactafftid INTEGER PRIMARY KEY,
    contactid INTEGER,
    affttypeid INTEGER,
    createdby INTEGER,
    createddate TEXT,
    lastupdatedby INTEGER,
    lastupdateddate TEXT,
    versionguid TEXT,
    tenantid INTEGER
);

CREATE TABLE IF NOT EXISTS galmeliotransact_products (
    productid INTEGER PRIMARY KEY,
    productname TEXT,
    tagname TEXT,
    ownerid INTEGER
);

CREATE TABLE IF NOT EXISTS unibase_taxrules (
    taxruleid INTEGER PRIMARY KEY,
    taxid INTEGER,
    statusid INTEGER,
    special1 TEXT
);
