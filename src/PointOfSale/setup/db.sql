-- The source of db.db: staff, menu, orders and the settings of receipts and prices.
-- Remake with: sqlite3 db.db < db.sql
CREATE TABLE Personnel (PersonnelID INTEGER PRIMARY KEY, Name TEXT, PIN TEXT, Status TEXT);
CREATE TABLE Preparations (PreparationsID INTEGER PRIMARY KEY, Name TEXT, Active TEXT);
-- The columns in the order of the menu's components: Category is set for a category, empty for an item
CREATE TABLE Items (ItemID INTEGER PRIMARY KEY, ItemName TEXT, ParentID INTEGER, Category TEXT, Unit TEXT, DefaultValue INTEGER,
    UnitIncrement INTEGER, Cost TEXT, PreparedBy INTEGER REFERENCES Preparations(PreparationsID), Status TEXT, Vat TEXT);
CREATE TABLE Specs (SpecsID INTEGER PRIMARY KEY, Spec TEXT);
CREATE TABLE ItemsSpecs (ItemsSpecsID INTEGER PRIMARY KEY, ItemsID INTEGER REFERENCES Items(ItemID), SpecsID INTEGER REFERENCES Specs(SpecsID), Status TEXT);
CREATE TABLE Orders (OrderID INTEGER PRIMARY KEY, OpenedAt INTEGER, ClosedAt INTEGER, OpenedBy INTEGER REFERENCES Personnel(PersonnelID),
    ClosedBy INTEGER, TableNo TEXT, Status INTEGER, TotalCost TEXT, Notes TEXT, Discount TEXT);
CREATE TABLE OrdersItems (OrdersItemsID INTEGER PRIMARY KEY, OrderID INTEGER REFERENCES Orders(OrderID), ItemID INTEGER REFERENCES Items(ItemID),
    HowMany INTEGER, Notes TEXT);
CREATE TABLE OrdersItemsSpecs (OrdersItemsSpecsID INTEGER PRIMARY KEY, OrdersItemsID INTEGER REFERENCES OrdersItems(OrdersItemsID),
    SpecsID INTEGER REFERENCES Specs(SpecsID));
CREATE TABLE Settings (SettingsID INTEGER PRIMARY KEY, Key TEXT, Value TEXT);

INSERT INTO Personnel VALUES (1, 'Admin', '1111', 'Active');
INSERT INTO Personnel VALUES (2, 'Waiter', '2222', 'Active');

INSERT INTO Preparations VALUES (1, 'None', 'false');
INSERT INTO Preparations VALUES (2, 'Kitchen', 'true');
INSERT INTO Preparations VALUES (3, 'Bar', 'true');
INSERT INTO Preparations VALUES (4, 'Desserts', 'false');

INSERT INTO Items VALUES (1, 'Food', 0, 'true', NULL, NULL, NULL, NULL, NULL, 'Active', NULL);
INSERT INTO Items VALUES (2, 'Drinks', 0, 'true', NULL, NULL, NULL, NULL, NULL, 'Active', NULL);
INSERT INTO Items VALUES (3, 'Burger', 1, NULL, 'pcs', 1, 1, '12.50', 2, 'Active', '10');
INSERT INTO Items VALUES (4, 'Salad', 1, NULL, 'pcs', 1, 1, '8.00', 2, 'Active', '10');
INSERT INTO Items VALUES (5, 'Cola', 2, NULL, 'pcs', 1, 1, '3.00', 3, 'Active', NULL);
INSERT INTO Items VALUES (6, 'Draught Beer', 2, NULL, 'cl', 33, 33, '4.50', 3, 'Active', '20');

INSERT INTO Specs VALUES (1, 'No onion');
INSERT INTO Specs VALUES (2, 'Extra cheese');
INSERT INTO Specs VALUES (3, 'With ice');
INSERT INTO Specs VALUES (4, 'Lemon');

INSERT INTO ItemsSpecs VALUES (1, 3, 1, 'Active');
INSERT INTO ItemsSpecs VALUES (2, 3, 2, 'Active');
INSERT INTO ItemsSpecs VALUES (3, 5, 3, 'Active');
INSERT INTO ItemsSpecs VALUES (4, 5, 4, 'Active');

INSERT INTO Settings (Key, Value) VALUES ('decimalKey', '.');
INSERT INTO Settings (Key, Value) VALUES ('currency', 'EUR');
INSERT INTO Settings (Key, Value) VALUES ('cboxReceiptWidth', '80');
INSERT INTO Settings (Key, Value) VALUES ('allowPersonnel', 'false');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptCompany', 'Restaurant');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptAdress', '1 Main Street');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptOrderNo', 'Order No');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptReceipt', 'Receipt');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptDate', 'Date');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptWaiter', 'Waiter');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptTable', 'Table');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptItem', 'Item');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptQty', 'Qty');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptPrice', 'Price');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptSubTotal', 'Amount');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptTotal', 'Total');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptVAT', 'Currency');
INSERT INTO Settings (Key, Value) VALUES ('txtReceiptAdditional', 'Thank you for your visit');
INSERT INTO Settings (Key, Value) VALUES ('VATOnly', 'VAT');
INSERT INTO Settings (Key, Value) VALUES ('DiscountOnly', 'Discount');
